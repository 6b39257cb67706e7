/*
 * Result envelope; Success starts true, so failures must set it false.
 */
namespace Jalraro.Shared.Api;

public class ServiceResponse<T>
{
	public T? Data { get; set; }
	public bool Success { get; set; } = true;
	public string Message { get; set; } = string.Empty;
}
