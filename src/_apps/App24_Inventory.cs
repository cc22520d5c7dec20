/*
 * Defines a resource record and a list-based inventory. Each Ressource2 has a type, a name, a
 * numeric value and max, and three lists of command strings filled by onUnlock, onBuy and onTick.
 * Inventory creates records through def, looks them up by name through get, and lists valued
 * records as text through dump.
 */
using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OTK3._apps
{
    class Ressource2
    {
        public string type;
        public string name;

        public List<string> req = new List<string>();
        public List<string> buy = new List<string>();
        public List<string> pwr = new List<string>();
        /// <summary>
        /// -1 marks no value; dump skips such records, while 0 counts as a real value.
        /// </summary>
        public float value = -1;
        public float max = -1;

        public Ressource2(string type, string name, float value = -1, float max = -1) {
            this.type = type;
            this.name = name;
            this.value = value;
            this.max = max;
        }

        /// <summary>
        /// Each on method appends its arguments in the given order, so repeated calls accumulate
        /// rather than replace.
        /// </summary>
        public void onUnlock(params string[] cmd) { for (int i = 0; i < cmd.Count(); i++) req.Add(cmd[i]); }
        public void onBuy(params string[] cmd) { for (int i = 0; i < cmd.Count(); i++) buy.Add(cmd[i]); }
        public void onTick(params string[] cmd) { for (int i = 0; i < cmd.Count(); i++) pwr.Add(cmd[i]); }


        public void onPowerup(params string[] cmd) { }
    }
    class Inventory
    {
        public List<Ressource2> inventory = new List<Ressource2>();

        /// <summary>
        /// Returned by get on every miss; callers receive this same instance each time instead of
        /// null.
        /// </summary>
        Ressource2 dummy = new Ressource2("dummy", "dummy", 0, 0);

        /// <summary>
        /// Appends without checking names, so duplicates are kept, and get then finds the last one
        /// added.
        /// </summary>
        public Ressource2 def( string type, string name, float value = -1, float max = -1) {
            Ressource2 r = new Ressource2(type, name, value, max);
            inventory.Add(r);
            return r;
        }

        public string dump(string filter) {
            // just for debugging

            string res = "";

            for (int i = 0; i < inventory.Count; i++) {
                Ressource2 ir = inventory[i];

                // Lists only records with a value above -1, one per line as name and value; an
                // empty filter matches every type.
                if (ir.value > -1) {
                    if(filter == "" || ir.type == filter)
                    {
                        res += ir.name + " " + ir.value.ToString() + "\n";
                    }
                }
            }
            return res;
        }
        public Ressource2 get(string name) {
            Ressource2 found = dummy;
            // The loop does not stop at the first match, so the last record with the name wins.
            for (int i = 0; i < inventory.Count; i++) {
                if (inventory[i].name == name) found = inventory[i];
            }
            return found;
        }
    }
}
