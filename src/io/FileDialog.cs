/*
 * Runs a modal open or save dialog drawn through a Layout. The caller calls browseFor every frame.
 * While show is false it returns "". While the dialog is open with no choice yet it returns "*".
 * Cancel returns "" and exec returns the chosen full path; both clear show. Each call lists the
 * current folder, rebuilds the layout and lets handle update path, the selected file, the typed
 * name and the result. Subclasses replace both virtual methods to draw other browsers.
 */
using System;
using System.IO;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;

using OTK3._main;
using OTK3.basic;
using OTK3.layout;

namespace OTK3.io
{
    class FileDialog
    {

        internal string[] dirs;
        internal string[] files;
        public Layout layout = new Layout(24);
        /// <summary>
        /// Folder being listed; navigation changes it from handle, and browseFor normalises it on
        /// the next frame.
        /// </summary>
        public string path = Directory.GetCurrentDirectory();
        /// <summary>
        /// Index in files of the clicked file, or -1 when none is selected, after navigation or
        /// while typing a name.
        /// </summary>
        private int selFileId = -1;
        private string filename = "";
        private string blankName = "";
        private string extension = ".png";
        private string type = "open";
        /// <summary>
        /// Computed at the start of each browseFor from path and filename, so the info text and
        /// exec button reflect the name as of the previous frame.
        /// </summary>
        private bool fileExists = false;
        public string file = "";
        public bool canceled = false;
        public bool exit = false;
        public bool show = false;

        public virtual string browseFor(string type, string extension, Rect viewport, InputData input, bool active = true)
        {
            path = TextParser.flattenPath(path);
            // Hidden dialogs return at once without touching the layout.
            if (!show)
                return "";
            canceled = exit = false;
            layout.clear(viewport);

            // An empty type clears the layout and returns "*", so nothing is drawn that frame.
            if (type == "")
                return "*";
            file = "*";
            this.type = type;
            this.extension = extension;
            fileExists = File.Exists(Path.Combine(path, filename));
            dirs = Directory.GetDirectories(path);
            // The extension is passed without a leading dot; it is joined as "*." plus extension.
            files = Directory.GetFiles(path,"*."+extension);
            for (int i = 0; i < dirs.Length; i++)
                dirs[i] = TextParser.flattenPath(dirs[i]);
            for (int i = 0; i < files.Length; i++)
                files[i] = TextParser.flattenPath(files[i]);

            layout.divideV("", "block:empty", -8);

            layout.divideV("block", "dlgTitle:title-|screenblock:frame",100);
            layout.divideV("screenblock", "title:title-|main:canvas.|filename:edit-|foot--", 8);
            layout.divideH("foot", "info:label.....|cancel:button.|exec:button.");

            // The trailing "..." entry has no name, so it only takes three flex shares of width
            // and creates no hotspot.
            layout.divideH("main", "dirs.|files.|...");
            layout.divideV("dirs", "up:button-|parent:label-|dir*" + dirs.Length.ToString() + ":dir-|.");
            layout.divideV("files", "file*" + files.Length.ToString() + ":file-|.");

            layout.processSurface(input, handle, active);

            if (canceled)
                file = "";

            // Closing happens after processing, so the frame that clicked cancel or exec still
            // returns its result.
            if (exit)
                show = false;
            return file;
        }

        public virtual void handle(Hotspot spot)
        {
            if (spot.name == "title")
                spot.caption = path;
            if (spot.name == "dlgTitle")
                spot.caption = type;
            if (spot.name == "parent")
            {
                string[] lsplit = path.Split('/');
                // Shows only the last segment of path after a slash.
                spot.caption = "/" + (lsplit.Length > 0 ? lsplit[lsplit.Length - 1] : "");
            }
            if (spot.name == "info")
            {
                spot.caption = "";
                // A save name that is only the extension means the typed base name is empty.
                if (type == "save" && filename == "." + extension)
                    spot.caption = "no filename";
                if (type == "save" && fileExists)
                    spot.caption = "file exists";
                if (type == "open" && !fileExists)
                    spot.caption = (filename == "" || filename == "." + extension) ? "no file selected" : "file does not exist";
            }
            if (spot.name == "up")
            {
                spot.setCaption("..", "left");
                DirectoryInfo u = Directory.GetParent(path);
                if (u == null)
                    spot.greyed = true;
                else if (spot.click)
                {
                    path = u.FullName;
                    selFileId = -1;
                    // A typed save name is kept when changing folders; in open mode the name is
                    // cleared because it belonged to the old folder.
                    if (type != "save") filename = "";
                    
                }
            }
            if (spot.type == "file")
            {
                string[] arr = files[spot.id].Split('/');
                string caption = arr[arr.Length - 1];
                spot.setCaption(caption, "left");
                spot.renderType = "button";
                // Clicking a file stores its spot id, which indexes files, and the selected file's
                // name is copied into filename.
                selFileId = spot.option(selFileId);
                if(selFileId == spot.id) //inefficient!!!!!
                    filename = caption;
            }
            if (spot.type == "dir")
            {
                string[] arr = dirs[spot.id].Split('/');
                spot.setCaption(arr[arr.Length - 1], "left");
                spot.renderType = "button";
                if (spot.click)
                {
                    path = dirs[spot.id];
                    selFileId = -1;
                    if (type != "save") filename = "";
                }
            }
            // While the field has focus the user edits only the part before the first dot, and the
            // extension is appended again, so filename always ends in the extension. Focusing the
            // field drops any list selection.
            if (spot.name == "filename")
                if (spot.focus)
                {
                    selFileId = -1;
                    blankName = filename.Split('.')[0];
                    blankName = spot.edit(blankName);
                    filename = blankName + "." + extension;
                }
                else
                    spot.caption = filename;
            if (spot.name == "cancel")
                if (spot.click)
                {
                    canceled = exit = true;
                }

            if (spot.name == "exec")
            {
                spot.caption = type;
                if (type == "open" && !fileExists)
                    spot.greyed = true;
                if (type == "save" && fileExists)
                    spot.caption = "OVERWRITE";
                if (type == "save" && filename == "." + extension)
                    spot.greyed = true;

                // An empty filename keeps exec greyed and skips the click check.
                if (filename == "")
                {
                    spot.greyed = true;
                    return;
                }
                if (spot.click && !spot.greyed)
                {
                    file = Path.Combine(path, filename);
                    canceled = false;
                    exit = true;
                }
            }
        }
    }
}
