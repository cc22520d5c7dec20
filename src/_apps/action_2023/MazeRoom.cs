/*
 * Holds one axis-aligned rectangle of the maze, used alike for rooms and for wall, pillar and
 * outer strips, with type and dir telling them apart, floorLevel and height giving the vertical
 * extent, and r1/r2 linking a wall to its neighbour rooms.
 */
using OTK3._main;

using OTK3.io;

using OTK3.math;

using System;
using System.Linq;

using OpenTK;


namespace OTK3._apps.action_2023;

internal class MazeRoom {
    public static Noise noise = new(123);

    public Rect rect;
    public Vector3 color = new Vector3(1, 1, 1) * 0.2f;
    public float height = 5;
    public string type;
    public string dir = "";
    public float floorLevel = 0;
    public MazeRoom r1 = null;
    public MazeRoom r2 = null;
    public bool stairs = false;

    public int numPortals = 0;
    public int numOpenWalls = 0;
    public bool ceiling = false;

    public MazeRoom(float x, float y, float width, float height, Vector3 color, string type, string dir) {
        rect = new Rect(x, y, width, height);
        this.color = color;
        this.type = type;
        this.dir = dir;
    }


    public MazeRoom(Rect rect, Vector3 color, string type, string dir) {
        this.rect = rect.clone();
        this.color = color;
        this.type = type;
        this.dir = dir;
    }

    /// <summary>
    /// The rect's Y becomes world Z.
    /// </summary>
    public Vector3 getFloorCenter() {
        return new Vector3(rect.X + rect.Width * 0.5f, floorLevel, rect.Y + rect.Height * 0.5f);
    }

    /// <summary>
    /// Returns only an offset, not added to the room's position, scaled by the larger side times f;
    /// every room draws from the one static noise stream.
    /// </summary>
    public Vector3 getEdgePos(float f = 1.2f) {
        var rel = noise.nextVector3(true);

        return rel * Math.Max(rect.Width, rect.Height) * f;
    }
}
