/*
 * Models a 2D polygon, built from a vertex list or XML, whose last vertex joins back to the first.
 * Contains uses even-odd ray casting, GetRandomPoint samples the bounding box until a point lands
 * inside, and distance helpers measure points against edges. CalculateProximityFactor turns
 * corner-to-edge distance into a 0..1 score, and DrawCornerBlips marks corners on the map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using GTA.Math;
using GTA;

public class PolygonArea
{
    public List<Vector2> Vertices { get; private set; }
    /// <summary>
    /// One generator shared by all polygons.
    /// </summary>
    private static readonly Random random = new Random();


    /// <summary>
    /// Stores the caller's list itself, so later changes to that list change this polygon.
    /// </summary>
    public PolygonArea(List<Vector2> vertices)
    {
        if (vertices.Count < 3) throw new ArgumentException("Polygon must have at least 3 vertices.");
        Vertices = vertices;
    }

    public PolygonArea(XmlNode polygonNode)
    {
        Vertices = new List<Vector2>();
        // Reads only direct Vertex children; a "12.5, -3" text becomes (12.5, -3), and any other
        // part count or unparsable number throws.
        foreach (XmlNode vertexNode in polygonNode.SelectNodes("Vertex"))
        {
            // Expects format "x, y" inside a Vertex tag
            string[] coordinates = vertexNode.InnerText.Split(',');
            if (coordinates.Length != 2)
                throw new FormatException("Vertex must be in the format 'x, y'.");

            // Parse coordinates with invariant culture
            if (!float.TryParse(coordinates[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out float x) ||
                !float.TryParse(coordinates[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out float y))
            {
                throw new FormatException("Invalid vertex format. Could not parse x or y as float.");
            }

            Vertices.Add(new Vector2(x, y));
        }

        if (Vertices.Count < 3) throw new ArgumentException("Polygon must have at least 3 vertices.");
    }


    /// <summary>
    /// Casts a ray toward +X and flips inside at each edge it crosses. The first test keeps only
    /// edges straddling point.Y, which also keeps the divisor nonzero. For square
    /// (0,0),(10,0),(10,10),(0,10) and point (5,5), only edge x=10 lies to the right, one flip
    /// gives inside.
    /// </summary>
    public bool Contains(Vector2 point)
    {
        bool inside = false;
        // j trails i and starts at the last vertex, so the closing edge from last to first is
        // checked too.
        for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
        {
            if ((Vertices[i].Y > point.Y) != (Vertices[j].Y > point.Y) &&
                (point.X < (Vertices[j].X - Vertices[i].X) * (point.Y - Vertices[i].Y) / (Vertices[j].Y - Vertices[i].Y) + Vertices[i].X))
            {
                inside = !inside;
            }
        }
        return inside;
    }

    /// <summary>
    /// Rejection sampling: expected tries equal bounding-box area divided by polygon area, so an
    /// axis-aligned rectangle succeeds first try.
    /// </summary>
    public Vector2 GetRandomPoint()
    {
        var boundingBox = GetBoundingBox();
        Vector2 point;
        do
        {
            // Generate random x and y within the bounding box
            float x = (float)(boundingBox.Min.X + random.NextDouble() * (boundingBox.Max.X - boundingBox.Min.X));
            float y = (float)(boundingBox.Min.Y + random.NextDouble() * (boundingBox.Max.Y - boundingBox.Min.Y));

            point = new Vector2(x, y);

            // Keep looping until the point is inside the polygon
        } while (!Contains(point));

        return point;
    }

    public (Vector2 Min, Vector2 Max) GetBoundingBox()
    {
        float minX = Vertices.Min(v => v.X);
        float maxX = Vertices.Max(v => v.X);
        float minY = Vertices.Min(v => v.Y);
        float maxY = Vertices.Max(v => v.Y);
        return (new Vector2(minX, minY), new Vector2(maxX, maxY));
    }

    /// <summary>
    /// Returns distance to the nearest edge even for points inside the polygon, never 0 just for
    /// being inside.
    /// </summary>
    public float GetClosestDistanceToPoint(Vector2 point)
    {
        float closestDistance = float.MaxValue;

        for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
        {
            Vector2 edgeStart = Vertices[j];
            Vector2 edgeEnd = Vertices[i];

            // Calculate the closest point on the line segment to 'point'
            Vector2 closestPointOnEdge = ClosestPointOnLine(edgeStart, edgeEnd, point);
            float distance = Vector2.Distance(closestPointOnEdge, point);

            closestDistance = Math.Min(closestDistance, distance);
        }

        return closestDistance;
    }

    private Vector2 ClosestPointOnLine(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
    {
        Vector2 direction = lineEnd - lineStart;
        // Projects onto the segment: from (0,0) to (10,0), point (4,3) gives t=0.4, point (4,0);
        // point (-5,2) gives t=-0.5, clamped to 0. A zero-length edge uses t=0 to avoid dividing
        // by zero.
        float t = direction == Vector2.Zero ? 0 : Vector2.Dot(point - lineStart, direction) / Vector2.Dot(direction, direction);

        // Clamp t to the range [0, 1] to find the closest point within the segment
        t = Math.Max(0, Math.Min(1, t));

        return lineStart + t * direction;
    }

    public float CalculateProximityFactor(PolygonArea zoneArea)
    {
        float minDistance = float.MaxValue;

        // Check each corner's distance to the zone area polygon
        foreach (var corner in Vertices)
        {
            float distance = zoneArea.GetClosestDistanceToPoint(corner);
            minDistance = Math.Min(minDistance, distance);
        }

        float maxDistance = 100f;
        // Linear falloff over 100 units: a nearest corner 25 away gives 0.75, 100 or more gives 0.
        // Only this polygon's corners are measured against the other's edges, not the reverse.
        float proximityFactor = Math.Max(0, 1 - (minDistance / maxDistance));

        return proximityFactor;  // Ranges from 0 (far) to 1 (closest)
    }

    public void DrawCornerBlips()
    {
        foreach (var corner in Vertices)
        {
            var blip = World.CreateBlip((Vector3)corner); // Convert Vector2 to Vector3 with z = 0
            blip.Color = BlipColor.White;        // Set blip color (optional)
            blip.Scale = 0.65f;                   // Set blip scale (optional)
            // Registered in Main.Blips; nothing here removes blips, so each call adds new ones.
            RespectMoneyPower.Main.Blips.Add(blip);
        }
    }
}
