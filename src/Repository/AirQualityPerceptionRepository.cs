/*
 * Stores and reads users' air quality perceptions in a PostGIS point table using Dapper.
 * AddOrUpdateAirQualityPerception first calls GetCurrentAirQualityPerceptionAsync to find a row
 * for the same user that is within 100 location units and under an hour old. If it finds one, it
 * overwrites that row; otherwise it inserts a new one. Every read splits the ST_X/ST_Y columns
 * into longitude and latitude and rebuilds Location as a (latitude, longitude) tuple. The GeoJSON
 * reader then flips the pair back to [longitude, latitude].
 */
using System.Text.Json;

using Dapper;

using Jalraro.Shared.Models;

namespace Jalraro.Shared.Repository;
public class AirQualityPerceptionRepository(ConfigurationModel configuration) : GenericRepository<AirQualityPerceptionModel>(configuration)
{
	public async Task<bool> AddOrUpdateAirQualityPerception(AirQualityPerceptionModel m)
	{
		AirQualityPerceptionModel? perception = await GetCurrentAirQualityPerceptionAsync(m.UserId, m.Location.Latitude, m.Location.Longitude);

		if (perception != null)
		{
			// Update existing entry
			string updateQuery = @"
                    UPDATE air_quality_perception
                    SET perception = @Perception,
                        location = ST_SetSRID(ST_MakePoint(@Longitude, @Latitude), 4326),
                        insert_time = now()
                    WHERE id = @Id";

			var rowsUpdated = await _connection.ExecuteAsync(updateQuery, new
			{
				Id = perception.Id,
				m.Perception,
				m.Location.Latitude,
				m.Location.Longitude
			});

			// True means a row was changed; the matched row keeps its id and gets a fresh
			// insert_time.
			return rowsUpdated > 0;
		}
		
			// Insert new entry
			string insertQuery = @"
                    INSERT INTO air_quality_perception (userid, perception, location, insert_time)
                    VALUES (@UserId, @Perception, ST_SetSRID(ST_MakePoint(@Longitude, @Latitude), 4326), now())";

			var rowsInserted = await _connection.ExecuteAsync(insertQuery, new
			{
				m.UserId,
				m.Perception,
				m.Location.Latitude,
				m.Location.Longitude
			});

			return rowsInserted > 0;
		
	}


	public async Task<IEnumerable<AirQualityPerceptionModel>> GetAllAirQualityPerceptions()
	{
		string query = @"
            SELECT id AS Id, userid AS UserId, perception AS Perception, 
                   ST_X(location) AS Longitude, ST_Y(location) AS Latitude, insert_time AS InsertTime
            FROM air_quality_perception";

		// Dapper multi-mapping cuts each row at the Longitude, Latitude and InsertTime columns.
		// Id, UserId and Perception fill the model, and the other three arrive as separate lambda
		// arguments.
		var perceptions = await _connection.QueryAsync<AirQualityPerceptionModel, double, double, DateTime, AirQualityPerceptionModel>(
			query,
			(model, lon, lat, insertTime) =>
			{
				// The tuple is (latitude, longitude), the reverse of the column order lon, lat.
				model.Location = (lat, lon);
				model.InsertTime = insertTime;
				return model;
			},
			splitOn: "Longitude,Latitude,InsertTime"
		);

		return perceptions;
	}
	public async Task<string> GetAllAirQualityPerceptionsGeoJson()
	{
		string query = @"
        SELECT id AS Id, userid AS UserId, perception AS Perception, 
               ST_X(location) AS Longitude, ST_Y(location) AS Latitude, insert_time AS InsertTime
        FROM air_quality_perception";

		var perceptions = await _connection.QueryAsync<AirQualityPerceptionModel, double, double, DateTime, AirQualityPerceptionModel>(
			query,
			(model, lon, lat, insertTime) =>
			{
				model.Location = (lat, lon);
				model.InsertTime = insertTime;
				return model;
			},
			splitOn: "Longitude,Latitude,InsertTime"
		);

		var geoJson = new
		{
			type = "FeatureCollection",
			features = perceptions.Select(r => new
			{
				type = "Feature",
				geometry = new
				{
					type = "Point",
					coordinates = new[] { r.Location.Longitude, r.Location.Latitude }
				},
				properties = new
				{
					id = r.Id,
					userid = r.UserId,
					perception = r.Perception,
					insert_time = r.InsertTime
				}
			})
		};

		return JsonSerializer.Serialize(geoJson);
	}

	public async Task<AirQualityPerceptionModel?> GetCurrentAirQualityPerceptionAsync(string userId, double latitude, double longitude)
	{
		string query = @"
                SELECT Id AS Id, userid AS UserId, perception AS Perception, 
                       ST_X(location) AS Longitude, ST_Y(location) AS Latitude, insert_time AS InsertTime
                FROM air_quality_perception
                WHERE userid = @UserId
                AND ST_DWithin(location, ST_SetSRID(ST_MakePoint(@Longitude, @Latitude), 4326), 100)
                AND EXTRACT(EPOCH FROM (now() - insert_time)) < 3600
                LIMIT 1";

		var result = await _connection.QueryAsync<AirQualityPerceptionModel, double, double, DateTime, AirQualityPerceptionModel>(
			query,
			(model, lon, lat, insertTime) =>
			{
				model.Location = (lat, lon);
				model.InsertTime = insertTime;
				return model;
			},
			new { UserId = userId, Latitude = latitude, Longitude = longitude },
			splitOn: "Longitude,Latitude,InsertTime"
		);
		// Returns null when no recent nearby row exists, which sends the caller to the insert
		// branch.
		return result.FirstOrDefault();
	}
}
