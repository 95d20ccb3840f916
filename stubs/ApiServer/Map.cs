// Stand-in for the map imagery service: pushpin pixel positions on a Web Mercator map (256-px tiles) and plain
// blank PNG images (no renderer) for map and picture requests.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    static class Map
    {
        // /REST/v1/Imagery/Map/Road/{lat},{lon}/{zoom}?mapSize={w},{h}&pp={lat},{lon};;...&mapMetadata=1
        public static object Answer(Req req)
        {
            var parts = req.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            int road = Array.FindIndex(parts, p => p.Equals("Road", StringComparison.OrdinalIgnoreCase));
            var center = road >= 0 && road + 1 < parts.Length ? Pair(parts[road + 1]) : new[] { 0.0, 0.0 };
            int zoom = road >= 0 && road + 2 < parts.Length && int.TryParse(parts[road + 2], out var z) ? z : 16;
            var size = Pair(req["mapSize"] ?? "350,350");
            int width = (int)Math.Clamp(size[0], 1, 2000), height = (int)Math.Clamp(size[1], 1, 2000);
            if (req["mapMetadata"] != "1") return Png(width, height);

            var (cx, cy) = Pixel(center[0], center[1], zoom);
            double left = cx - width / 2.0, top = cy - height / 2.0;
            var pins = new JArray();
            // Only the latitude and longitude before the first semicolon of each pp value are
            // read, so an icon style or label written after it is ignored here, while the real
            // imagery service uses them to draw the pin.
            foreach (var pp in req.Query.Where(kv => kv.Key == "pp").Select(kv => Pair(kv.Value.Split(';')[0])))
            {
                var (px, py) = Pixel(pp[0], pp[1], zoom);
                pins.Add(new JObject
                {
                    ["anchor"] = new JObject { ["x"] = (int)Math.Round(px - left), ["y"] = (int)Math.Round(py - top) },
                    ["topLeftOffset"] = new JObject { ["x"] = -12, ["y"] = -39 },
                    ["bottomRightOffset"] = new JObject { ["x"] = 12, ["y"] = 0 },
                    ["point"] = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(pp[0], pp[1]) },
                });
            }
            var (north, west) = Coordinate(left, top, zoom);
            var (south, east) = Coordinate(left + width, top + height, zoom);
            var resource = new JObject
            {
                ["__type"] = "StaticMapMetadata", ["bbox"] = new JArray(south, west, north, east), ["imageHeight"] = height, ["imageWidth"] = width,
                ["mapCenter"] = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(center[0], center[1]) }, ["pushpins"] = pins, ["zoom"] = zoom.ToString(),
            };
            // The reply always reports ValidCredentials with status 200 because no key argument is
            // read at all, whereas the real service refuses a request that lacks a valid key.
            return new JObject
            {
                ["authenticationResultCode"] = "ValidCredentials", ["statusCode"] = 200, ["statusDescription"] = "OK",
                ["resourceSets"] = new JArray(new JObject { ["estimatedTotal"] = 1, ["resources"] = new JArray(resource) }),
            };
        }

        static double[] Pair(string text) =>
            text.Split(',').Select(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0).Concat(new[] { 0.0, 0.0 }).Take(2).ToArray();

        static (double x, double y) Pixel(double lat, double lon, int zoom)
        {
            double size = 256 * Math.Pow(2, zoom), sin = Math.Sin(Math.Clamp(lat, -85.05112878, 85.05112878) * Math.PI / 180);
            return ((lon + 180) / 360 * size, (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size);
        }

        static (double lat, double lon) Coordinate(double x, double y, int zoom)
        {
            double size = 256 * Math.Pow(2, zoom);
            return (90 - 360 * Math.Atan(Math.Exp((y / size - 0.5) * 2 * Math.PI)) / Math.PI, x / size * 360 - 180);
        }

        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double Rad(double d) => d * Math.PI / 180;
            double h = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
            return 6376500.0 * 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h));
        }

        // A light grey RGB PNG of the given size.
        public static byte[] Png(int width, int height)
        {
            var raw = new byte[(width * 3 + 1) * height];
            for (int i = 0; i < raw.Length; i++) raw[i] = i % (width * 3 + 1) == 0 ? (byte)0 : (byte)0xDD;
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true)) zlib.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        static void Chunk(Stream png, string type, byte[] data)
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian(data.Length));
            png.Write(typed);
            png.Write(BigEndian((int)~crc));
        }
    }
}
