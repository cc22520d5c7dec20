/*
 * Shows a paged grid of files with one extension under a root folder. Folder buttons move down
 * into subfolders, an up button stops at the root, and prev/next buttons move between pages. Each
 * browseFor call lists the current folder, rebuilds the layout, places file cells with multiGrid
 * and then runs handle on every hotspot through processSurface. handle reads and changes the
 * shared browsing state: current folder, page start, and hovered, selected and dragged file names.
 * It also records where each visible file's cell sits in viewports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;

using OTK3._main;
using OTK3.basic;
using OTK3.layout;

namespace OTK3.io
{
    class AssetBrowser : FileDialog
    {
        /// <summary>
        /// Folder currently listed; stays empty until the first browseFor sets it to path, and the
        /// up button never moves it above path.
        /// </summary>
        private string subpath = "";
        public string overname = "";
        public string dragname = "";
        public string selName = "";
        public string collection = "";
        public string type = "";
        /// <summary>
        /// Rebuilt every frame: browseFor clears it, then handle adds one entry per visible asset
        /// cell, keyed by full file path.
        /// </summary>
        public Dictionary<string, Rect> viewports = new Dictionary<string, Rect>();
        /// <summary>
        /// Index in files of the first cell on the current page; multiGrid snaps it to a multiple
        /// of max, and entering another folder resets it to 0.
        /// </summary>
        private int startIndex = 0;
        private int numFiles = 0;
        /// <summary>
        /// Cells per page, computed by multiGrid from the content rectangle; never below 1.
        /// </summary>
        private int max;
        private int numPages;
        private int page;

        public override void handle(Hotspot spot)
        {
            if (spot.name == "path")
                spot.caption = subpath != "" ? subpath.Substring(path.Length - 1) : "";
            // Shows the hovered file's name with the folder path and its following slash removed.
            if (spot.name == "file")
                spot.caption = overname != "" ? overname.Substring(subpath.Length + 1) : "";
            if (spot.name == "up")
            {
                spot.setCaption("..", "left");
                DirectoryInfo u = Directory.GetParent(subpath);
                string parentDir = u == null ? "" : TextParser.flattenPath(u.FullName);
                // Greyed when there is no parent or when already at the root path, so navigation
                // stays inside path.
                if (u == null || subpath == path)
                    spot.greyed = true;
                else if (spot.click && subpath != path)
                {
                    subpath = parentDir;
                    startIndex = 0;
                    overname = "";
                }
            }
            if (spot.type == "folder")
            {
                // spot.id is the copy index from the "folder*N" layout entry, so it indexes dirs
                // directly.
                string[] arr = dirs[spot.id].Split('/');
                spot.setCaption(arr[arr.Length - 1], "left");
                spot.renderType = "button";
                if (spot.click)
                {
                    subpath = dirs[spot.id];
                    startIndex = 0;
                    overname = "";
                }
            }

            if (spot.name == "info")
                spot.caption = (page + 1) + "/" + numPages;

            if (spot.type == "asset")
            {
                Rect r = spot.rect.inflated(-4, -4);
                string filename = files[spot.id];
                // Cell rectangle shrunk by 4 on each side, stored under the file path.
                viewports.Add(filename, r);
                spot.caption = "";
                spot.renderType = "button";

                if (spot.over)
                    overname = filename;
                // A click makes this file the selection; otherwise selName is kept and the
                // matching cell is drawn as checked.
                selName = spot.option(selName, filename);
                if (spot.down)
                    dragname = filename;
            }

            if (spot.name == ">")
            {
                // Moves forward only while at least one file lies past the current page.
                if (startIndex < numFiles - max)
                {
                    if (spot.click)
                        startIndex += max;
                }
                else if (startIndex > numFiles - max)
                    spot.greyed = true;
            }

            if (spot.name == "<")
            {
                // Moves back only when a previous page exists.
                if (startIndex >= max)
                {
                    if (spot.click)
                        startIndex -= max;
                }
                else if (startIndex < max)
                    spot.greyed = true;
            }
        }

        /// <summary>
        /// Lays out hnum square cells per row in the parent rectangle, as many rows as fit.
        /// Example: content 300 wide and 250 high, hnum 3 gives cell side 100, 2 rows, max 6; with
        /// 14 files numPages is 3, and startIndex 7 gives page 1 and is snapped to 6, so cells
        /// asset6 to asset11 are added. Each hotspot's id is its index in files.
        /// </summary>
        public void multiGrid(Layout layout, string parent, string name, string type, int num, int hnum)
        {
            Rect rect = layout.getRect(parent);
            int vnum = hnum;
            float scaleFactor = (rect.Width - 0) / vnum;
            max = (int)(rect.Height / scaleFactor) * vnum;
            if (max <= 1)
                max = 1;
            numPages = (int)Math.Ceiling((double)num / max);
            page = startIndex / max;
            startIndex = page*max;
            // Only max cells are ever created; on the last page, indexes at or past num get no
            // hotspot.
            for (int i = 0; i < Math.Min(num, max); i++)
            {
                int y = i / vnum;
                int x = i - (y * vnum);
                int index = startIndex + i;
                if (index < num)
                    layout.addHotspot(name + index, parent + "_" + name + index, null, type, index, rect.X + x * scaleFactor, rect.Y + y * scaleFactor, scaleFactor, scaleFactor, rect);

            }
            

        }

        public override string browseFor(string type, string extension, Rect viewport, InputData input, bool active = true)
        {
            // Paths are normalised each frame so prefix comparisons and Substring offsets in
            // handle line up.
            path = TextParser.flattenPath(path);
            subpath = TextParser.flattenPath(subpath);

            if (input.keys[Key.Escape])
                selName = "";
            file = "";
            if (subpath == "")
                subpath = path;
            // Folders and files are re-read from disk on every call, so changes on disk show up on
            // the next frame.
            dirs = Directory.GetDirectories(subpath);
            for (int i = 0; i < dirs.Length; i++)
                dirs[i] = TextParser.flattenPath(dirs[i]);
            files = Directory.GetFiles(subpath, "*." + extension);
            for (int i = 0; i < files.Length; i++)
                files[i] = TextParser.flattenPath(files[i]);
            viewports.Clear();

            // Order matters: the layout must be divided before multiGrid reads the "content"
            // rectangle, and multiGrid must run before processSurface so asset spots exist and
            // page and numPages are set when handle captions "info".
            layout.clear(viewport);
            layout.divideV("", "path:title-|file:title-|up:button-|folder*" + dirs.Length.ToString() + ":folder-|content.|info:label-|foot-", 4 );
            layout.divideH("foot", "<:button.|>:button.");

            numFiles = files.Length;
            multiGrid(layout, "content", "asset", "asset", numFiles, 3);
            layout.processSurface(input, handle, active);

            return file;
        }
    }
}
