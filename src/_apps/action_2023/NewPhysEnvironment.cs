/*
 * Tracks signed-distance primitives in a spatial hash and turns overlaps into keyed collision
 * events that last across calls. addItem registers a primitive and gives it a numeric string key;
 * only primitives also placed in dynamics are tested as candidates in findCollisions. Each overlap
 * creates or refreshes a directed event in collisions, and each call steps every event's state
 * down by one, queuing it for removal at zero, so an event lives only while it keeps being
 * refreshed.
 */
using OTK3.math;

using OTK3.sdf;

using System.Collections.Generic;

using OpenTK;


namespace OTK3._apps.action_2023;

internal class CollEvent {
    public sdfPrimitive candidate;
    public sdfPrimitive opponent;
    public Vector3 normal;
    public float dist;
    public string keys;
    /// <summary>
    /// Counted down once per findCollisions call; reaching zero queues removal.
    /// </summary>
    public CollState state = CollState.CREATE;

    public CollEvent(sdfPrimitive candidate, sdfPrimitive opponent, Vector3 normal, float dist) {
        this.candidate = candidate;
        this.opponent = opponent;
        this.normal = normal;
        this.dist = dist;
        // Joins the primitives' own key fields with ':', unlike the collisions dictionary key,
        // which joins this environment's keys with '|'.
        keys = candidate.key + ":" + opponent.key;
    }
}

internal class DynComponent {
    public bool rigid = true;

    private Vector3 a;
    private Vector3 v;

    public DynComponent(bool rigid = true) {
        this.rigid = rigid;
    }
}

internal class NewPhysEnvironment {
    public MultiHashGrid myHash = new();
    public sdfPrimitiveGroup sdfCollection = new();
    private Dictionary<sdfPrimitive, string> keys = new();

    public Dictionary<sdfPrimitive, DynComponent> dynamics = new();
    public Dictionary<sdfPrimitive, string> names = new();
    public Dictionary<string, CollEvent> collisions = new();
    private List<string> kills = new();

    private uint uKey = 0;

    public NewPhysEnvironment() {
    }

    public void addItem(sdfPrimitive sdf) {
        myHash.tryAddItem(sdf);
        // Re-adding keeps the existing key, so a primitive's key stays stable.
        if (!keys.ContainsKey(sdf)) {
            uKey++;
            keys.Add(sdf, uKey.ToString());
        }
    }

    public void killItem(sdfPrimitive sdf) {
        myHash.tryRemoveItem(sdf);
        if (dynamics.ContainsKey(sdf)) {
            dynamics.Remove(sdf);
        }
    }


    public void findCollisions() {
        // Events queued in the previous call are removed first, so an event whose state hit zero
        // stays visible until the next call.
        foreach (var kill in kills) collisions.Remove(kill);
        kills.Clear();
        foreach (var entry in dynamics) {
            var candidate = entry.Key;
            candidate.dirty = true;
            myHash.update(candidate);
            Vector3 lastPos = candidate.sys.Pos.Xyz;
            // sdfCollection is a scratch buffer, refilled per candidate from the hash around its
            // position.
            sdfCollection.members.Clear();
            myHash.collect(lastPos, sdfCollection, candidate.bSphereRad);
            foreach (var opponent in sdfCollection.members) {
                if (opponent == candidate) continue;
                if (!opponent.active) continue;
                if (!candidate.active) continue;

                var overlap = opponent.distance(candidate.sys.Pos, candidate.bSphereRad);
                if (overlap < 0) {
                    var normal = opponent.getGradient(candidate.sys.Pos);
                    //generate Collision Event
                    addCollisionEvent(candidate, opponent, normal, overlap);
                    addCollisionEvent(opponent, candidate, normal, overlap);

                    // Only the candidate moves, by half of normal times overlap; e.g. overlap -0.2
                    // shifts its translation row by -0.1 along normal.
                    if (candidate.rigid && opponent.rigid) {
                        candidate.sys.mat.Row3.Xyz += normal * overlap * 0.5f;
                    }
                }
            }
        }

        foreach (var entry in collisions) {
            var collision = entry.Value;
            collision.state = collision.state - 1;
            if (collision.state == 0) {
                kills.Add(entry.Key);
            }
        }
    }


    /// <summary>
    /// Returns null when either primitive never went through addItem.
    /// </summary>
    private CollEvent addCollisionEvent(sdfPrimitive candidate, sdfPrimitive opponent, Vector3 normal, float dist) {
        string key1;
        string key2;
        CollEvent collEvent = null;
        if (keys.TryGetValue(candidate, out key1) && keys.TryGetValue(opponent, out key2)) {
            var k = key1 + "|" + key2;
            if (collisions.TryGetValue(k, out collEvent)) {
                //don't remove, but refresh
                collEvent.state = CollState.ENTER;
                collEvent.normal = normal;
                collEvent.dist = dist;
            }
            else {
                collEvent = new CollEvent(candidate, opponent, normal, dist);
                collisions.Add(k, collEvent);
            }
        }
        else return null;

        return collEvent;
    }
}
