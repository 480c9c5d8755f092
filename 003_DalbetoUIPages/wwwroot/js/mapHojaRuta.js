// The route sheet map (MapaHojaRuta) drawn in plain SVG, with no map library: each located
// customer is a numbered marker placed by its latitude and longitude inside the box that holds
// them all. initMap draws, centerOnMarker zooms on one, fitAllMarkers shows all again and
// calculateRoute joins the stops in their order.
window.mapHojaRuta = (function () {
    const ns = "http://www.w3.org/2000/svg";
    const size = 1000, pad = 60;
    let svg = null, points = [], route = null;

    function el(name, attrs) {
        const e = document.createElementNS(ns, name);
        for (const k in attrs) e.setAttribute(k, attrs[k]);
        return e;
    }

    function view(x, y, w, h) { svg.setAttribute("viewBox", `${x} ${y} ${w} ${h}`); }

    return {
        initMap: function (clientes) {
            const box = document.getElementById("map-hoja-ruta");
            if (!box) return;
            box.innerHTML = "";
            svg = el("svg", { width: "100%", height: "100%", preserveAspectRatio: "xMidYMid meet" });
            svg.style.background = "#eef3f7";
            box.appendChild(svg);
            route = null;
            const lats = clientes.map(c => Number(c.latitud)), lons = clientes.map(c => Number(c.longitud));
            const minLat = Math.min(...lats), maxLat = Math.max(...lats), minLon = Math.min(...lons), maxLon = Math.max(...lons);
            const span = Math.max(maxLat - minLat, maxLon - minLon) || 0.01;
            points = clientes.map((c, i) => {
                // Centred on the middle of the box, so a single stop sits in the middle.
                const x = size / 2 + (Number(c.longitud) - (minLon + maxLon) / 2) / span * (size - 2 * pad);
                const y = size / 2 - (Number(c.latitud) - (minLat + maxLat) / 2) / span * (size - 2 * pad);
                const g = el("g", {});
                const title = el("title", {});
                title.textContent = [c.nombre, c.direccion, c.localidad].filter(Boolean).join(" - ");
                g.appendChild(title);
                g.appendChild(el("circle", { cx: x, cy: y, r: 18, fill: c.esCobranza ? "#ff9800" : "#1976d2", stroke: "#fff", "stroke-width": 3 }));
                const n = el("text", { x: x, y: y + 6, "text-anchor": "middle", "font-size": 18, fill: "#fff" });
                n.textContent = c.orden ?? (i + 1);
                g.appendChild(n);
                const label = el("text", { x: x + 24, y: y + 6, "font-size": 16, fill: "#333" });
                label.textContent = c.nombre ?? "";
                g.appendChild(label);
                svg.appendChild(g);
                return { x: x, y: y, marker: g.querySelector("circle") };
            });
            view(0, 0, size, size);
        },
        centerOnMarker: function (index) {
            const p = points[index];
            if (!svg || !p) return;
            points.forEach(q => q.marker.setAttribute("stroke", "#fff"));
            p.marker.setAttribute("stroke", "#d32f2f");
            view(p.x - size / 8, p.y - size / 8, size / 4, size / 4);
        },
        fitAllMarkers: function () {
            if (svg) view(0, 0, size, size);
        },
        calculateRoute: function () {
            if (!svg || points.length < 2) return;
            if (route) route.remove();
            route = el("polyline", { points: points.map(p => `${p.x},${p.y}`).join(" "), fill: "none", stroke: "#1976d2", "stroke-width": 4, "stroke-dasharray": "10 6" });
            svg.insertBefore(route, svg.firstChild);
        }
    };
})();
