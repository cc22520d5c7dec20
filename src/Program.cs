/*
 * Runs one App, chosen from the command line, in a 1280 by 720 window that is disposed afterwards.
 */
using System;
using OTK3.basic;
using OTK3._apps.action_2023;
using OTK3._main;

namespace OTK3
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {

            // WorkspaceApp.create is tried first; otherwise an App subclass with that exact simple
            // name is created by reflection.
            using (HWWindow window = new HWWindow(1280, 720, "empty window"))
            {
                // the first argument names the App (or Workspace) class to run
                App ap = args.Length == 0 ? new AppPolyBlocks() : _apps.WorkspaceApp.create(args[0]) ?? (App)Activator.CreateInstance(
                    Array.Find(typeof(App).Assembly.GetTypes(), t => t.Name == args[0] && t.IsSubclassOf(typeof(App))));

                window.run(ap);
            }
        }
    }
}
