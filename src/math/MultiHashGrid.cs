/*
 * Sorts sdf primitives into three spatial hash grids, which are tried in a fixed order. Anything
 * that no grid accepts goes into an overflow group, rest. Insertion stops at the first grid whose
 * tryAddItem succeeds, while removal asks every grid and rest. Queries gather the grid buckets
 * near a point or along a ray into a caller's group and then append the whole of rest, so callers
 * still see primitives that no grid could hold.
 */
using OpenTK;
using OTK3.basic;
using OTK3.sdf;
using OTK3.mesh;

using System;
using System.Collections.Generic;

namespace OTK3.math
{
    class MultiHashGrid
    {
        public List<SpatialHashGrid> grids = new List<SpatialHashGrid>();
        public sdfPrimitiveGroup rest = new sdfPrimitiveGroup();
        public MultiHashGrid()
        {
            grids.Add(new SpatialHashGrid(28,new Vector3(1,0,0)));
            grids.Add(new SpatialHashGrid(67, new Vector3(0, 1, 0)));
            grids.Add(new SpatialHashGrid(253, new Vector3(0, 0, 1)));
        }
        /// <summary>
        /// Removing before adding lets a moved or resized primitive land in whichever grid accepts
        /// it now, without leaving a stale entry in another grid or in rest.
        /// </summary>
        public void update(sdfPrimitive sdf)
        {
            tryRemoveItem(sdf);
            tryAddItem(sdf);
        }
        public void tryAddItem(sdfPrimitive sdf)
        {
            bool added = false;
            foreach(SpatialHashGrid grid in grids)
            {
                if(!added)
                    added = grid.tryAddItem(sdf);
            }
            if(!added)
            {
                Console.WriteLine("too big for all grids "+sdf.radii.Length);
                rest.members.Add(sdf);
            }
        }
        public bool tryRemoveItem(sdfPrimitive sdf)
        {
            bool removed = false;
            foreach (SpatialHashGrid grid in grids)
            {
                // The non-short-circuit |= asks every grid, even after one has reported a removal.
                removed |= grid.tryRemoveItem(sdf);
            }
            removed |= rest.members.Remove(sdf);
            return removed;
        }
        public void collect(Vector3 worldpos,sdfPrimitiveGroup collection,float rad)
        {
            List<string> keys = new List<string>();
            sdfPrimitiveGroup container;
            foreach (SpatialHashGrid grid in grids)
            {
                grid.collect(worldpos,keys,0);
                foreach(var k in keys)
                {
                    if(grid.grid.TryGetValue(k,out container))
                    {
                        addContainer(container, collection, worldpos, rad);
                    }
                }
                // Clearing here stops one grid's keys from being looked up again in the next
                // grid's dictionary.
                keys.Clear();
            }
            // The overflow group is added as a single member and skips the distance test that is
            // applied to bucket contents.
            collection.members.Add(rest);
        }
        public void gridCast(Vector3 worldpos,Vector3 raypos, sdfPrimitiveGroup collection)
        {
            List<string> keys = new List<string>();
            sdfPrimitiveGroup container;
            foreach (SpatialHashGrid grid in grids)
            {
                grid.gridCast(worldpos, raypos, keys);
                foreach (var k in keys)
                {
                    if (grid.grid.TryGetValue(k, out container))
                    {
                        // Unlike collect, whole buckets are added here without a distance test.
                        collection.members.Add(container);
                    }
                }
                keys.Clear();
            }
            collection.members.Add(rest);
        }
        private void addContainer(sdfPrimitiveGroup container, sdfPrimitiveGroup collection, Vector3 worldPos,float rad)
        {
            foreach(var o in container.members)
            {
                switch(o.type)
                {
                    case sdfType.UNION:
                        // Union members are nested groups, so recursion flattens their contents
                        // into the collection instead of adding them as one group.
                        addContainer((sdfPrimitiveGroup)o, collection, worldPos, rad);
                        break;
                    default:
                        // Keeps a primitive when its bounding sphere overlaps the query sphere: a
                        // centre distance of 3 with bSphereRad 1 and rad 2.5 passes, because 3 <
                        // 3.5.
                        if((worldPos-o.sys.Pos.Xyz).Length < o.bSphereRad+rad)
                            collection.members.Add(o);
                        break;
                }
            }
        }
    }
}
