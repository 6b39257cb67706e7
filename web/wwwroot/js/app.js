// Browser functions the app calls through JS interop.
window.jalraro = {
    // The device's position as { latitude, longitude }; rejects when it is refused or unavailable.
    getLocation: () => new Promise((resolve, reject) => {
        if (!navigator.geolocation) {
            reject(new Error("Geolocation is not available"));
            return;
        }
        navigator.geolocation.getCurrentPosition(
            p => resolve({ latitude: p.coords.latitude, longitude: p.coords.longitude }),
            e => reject(new Error(e.message)),
            { timeout: 10000, maximumAge: 60000 });
    })
};

// Lets the real-time map fill the page below the app bar.
window.applyStylesToRealTimeMap = () => {
    document.querySelectorAll(".realtime-map-stand-in").forEach(map => {
        map.style.height = "calc(100svh - 100px)";
    });
};
