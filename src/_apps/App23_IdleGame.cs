using OpenTK;
using OTK3._main;
using OTK3.basic;
using OTK3.layout;
using System;
using System.Collections.Generic;

namespace OTK3._apps
{
    /// <summary>
    /// Maps resource names to amounts. A missing name reads as 0, and costs are stored as negative
    /// amounts so that adding a cost deducts it.
    /// </summary>
    class RessourceVec
    {
        public Dictionary<string, float> ressources = new Dictionary<string, float>();

        public void write(string name, float value) {
            if (ressources.ContainsKey(name)) ressources[name] = value;
            else ressources.Add(name, value);
        }

        public float read(string name) {
            float value = 0;
            // On a miss, TryGetValue leaves value at the default 0, so unknown resources read as
            // empty.
            ressources.TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// Adds gain times fac and creates the entry if absent. Paying a cost of -15 pumpkins from
        /// 20 leaves 5.
        /// </summary>
        public void changeBy(string name, float gain, float fac) {
            if (ressources.ContainsKey(name)) ressources[name] += gain * fac;
            else ressources.Add(name, gain * fac);
        }

        public void changeBy(RessourceVec gain, float fac) {
            foreach (KeyValuePair<string, float> kv in gain.ressources) {
                changeBy(kv.Key, kv.Value, fac);
            }
        }

        /// <summary>
        /// Names not yet present are ignored instead of created.
        /// </summary>
        public void multiplyBy(string name, float fac) {
            if (ressources.ContainsKey(name)) ressources[name] *= fac;
        }

        public void multiplyBy(float fac) {
            // Iterates over a copied key list, so the dictionary is never written while its key
            // collection is being enumerated.
            List<string> keys = new List<string>(ressources.Keys);
            for (int i = 0; i < keys.Count; i++) {
                ressources[keys[i]] *= fac;
            }
        }

        /// <summary>
        /// Every entry of cost must be covered by its absolute value, so the sign convention of
        /// costs does not matter here; an empty cost is always affordable. &amp;= keeps checking
        /// the remaining entries after a failure, but the answer is the same.
        /// </summary>
        public bool canPay(RessourceVec cost) {
            bool ok = true;
            foreach (KeyValuePair<string, float> kv in cost.ressources) {
                ok &= read(kv.Key) >= Math.Abs(kv.Value);
            }
            return ok;
        }
    }

    /// <summary>
    /// One purchasable item. yield is the pumpkin income per owned unit per second, count is how
    /// many are owned, and powers maps building names to multipliers that produce reads for
    /// powerups.
    /// </summary>
    class Ressource
    {
        public string name;
        public float yield;
        public int count;
        public bool once;
        public RessourceVec requires = new RessourceVec();
        public RessourceVec cost = new RessourceVec();
        public RessourceVec powers = new RessourceVec();
        public bool locked = true;
        public string info = "";

        public Ressource(string name, bool once = false) {
            this.name = name;
            this.once = once;
        }

        /// <summary>
        /// Writes the prices under the pumpkins and diamonds keys as given, so callers must pass
        /// them negative to match the deducting convention of changeBy.
        /// </summary>
        public Ressource(string name, float gold, float diamonds, float yield, bool once=false) {
            this.name = name;
            cost.write("pumpkins", gold);
            cost.write("diamonds", diamonds);
            this.yield = yield;
            this.once = once;
        }

        public void onBuy(string name, float value) {
            cost.write(name, value);
        }

        /// <summary>
        /// Every entry goes into powers, and the pumpkins entry is also copied into yield, which is
        /// the only value that produce uses for income.
        /// </summary>
        public void onRun(string name, float value) {
            powers.write(name, value);
            if (name == "pumpkins") yield = value;
        }
    }

    class App23_IdleGame : App
    {
        /// <summary>
        /// Each purchase multiplies the building's cost by this factor; a -15 cost becomes -17.4,
        /// and after a second purchase about -20.2.
        /// </summary>
        float buildingCostIncrease = 1.16f;
        float buildingCostRefund = 0.5f;

        RessourceVec ressources = new RessourceVec();
        /// <summary>
        /// Cumulative pumpkins that purchases never reduce; produce compares it against building
        /// prices to unlock them.
        /// </summary>
        RessourceVec everEarned = new RessourceVec();
        List<Ressource> templates = new List<Ressource>();
        List<Ressource> powerups = new List<Ressource>();
        float earnPerSecond = 0;
        Queue<string> messages = new Queue<string>();

        Layout layout = new Layout(24);
        /// <summary>
        /// Number of building rows to lay out. produce recomputes it after the handler has run, so
        /// a newly unlocked row appears on the following frame.
        /// </summary>
        int maxId = 0;

        Random rnd = new Random();

        public App23_IdleGame()
        {
            Ressource t;

            // Templates are ordered by price, and produce unlocks each one only after at least one
            // of the previous template has been bought.
            t = new Ressource("stinking dung hills", false);
            t.onBuy("pumpkins", -15f);
            t.onRun("water", -0.1f);
            t.onRun("pumpkins", 4);
            t.info = "adds fine aroma to your pumpkins";
            templates.Add(t);

            t = new Ressource("dead trees", false);
            t.onBuy("pumpkins", -50f);
            t.onRun("pumpkins", 16);
            t.info = "pumpkins grow well in between dead trees";
            templates.Add(t);

            t = new Ressource("scary scarecrow", false);
            t.onBuy("pumpkins", -200f);
            t.onRun("pumpkins", 50f);
            t.info = "keeps nasty birds and dirty children away";
            templates.Add(t);

            t = new Ressource("rotten fences", false);
            t.onBuy("pumpkins", -800f);
            t.onRun("pumpkins", 160f);
            t.info = "a rotten labyrinth with rusty nails to protect your pumpkins";
            templates.Add(t);

            t = new Ressource("misty graveyard", false);
            t.onBuy("pumpkins", -2600f);
            t.onRun("pumpkins", 500f);
            t.info = "pumpkins flourish on graveyards";
            templates.Add(t);

            t = new Ressource("zombie gardener's hut", false);
            t.onBuy("pumpkins", -4000f);
            t.onRun("pumpkins", 660f);
            t.info = "Your personal zombie gardeners regularly provide water, fertilizer and some ugly rats for your pumpkin farm.";
            templates.Add(t);

            t = new Ressource("scary house", false);
            t.onBuy("pumpkins", -20000f);
            t.onRun("pumpkins", 4300f);
            t.info = "Making uncanny noises to frighten curious people.";
            templates.Add(t);

            t = new Ressource("maniac mansion", false);
            t.onBuy("pumpkins", -800000f);
            t.onRun("pumpkins", 50300f);
            t.info = "Keeps away police officers searching missing children. Or eats both, sometimes.";
            templates.Add(t);

            t = new Ressource("pumpkin castle", false);
            t.onBuy("pumpkins", -4000000f);
            t.onRun("pumpkins", 113040f);
            t.info = "A pumpkin master castle, prepared for world domination!";
            templates.Add(t);

        }

        private void addTemplate(string cat, string name, string requires, string yield, bool once = false) { 

        }

        public override void mainloop(Rect viewport, InputData input) {
            guiView.resize(viewport);
            layout.clear(viewport);
            layout.divideH("", "lt:frame.|canvas....|buildings:frame..|powerups:frame.", 40, 0, 0);
            layout.divideH("lt", "log:label.", 4, 0, 0);
            // building*N appears to repeat the building spot N times; each spot's id is then used
            // as an index into templates, which is why maxId is capped at templates.Count.
            layout.divideV("buildings", "pumpkins:label-|diamonds:label-|-|building*" + maxId.ToString() + ":building--|.", 4, 0, 0);
            layout.divideV("powerups", "powerup*" + powerups.Count.ToString() + ":powerup--|.", 4, 0, 0);

            layout.divideV("canvas",".|mid|.|instmsg:title-",0, 0, 0);
            layout.divideH("mid", ".|dig:button.|.", 0, 0, 0);

            
            layout.processSurface(input, handle);
            
            guiRenderer.draw(layout.spots);
            // Income is applied after the GUI pass, so captions show the values from before this
            // frame's production.
            produce((float)input.elapsed);

        }

        private void produce(float elapsedSeconds) {
            earnPerSecond = 0;
            int oldMaxId = maxId;
            maxId = -1;
            for (int i = 0; i < templates.Count; i++) {
                Ressource est = templates[i];
                bool req = true;
                // The first template has no predecessor to require.
                if(i > 0 && templates[i - 1].count == 0) req = false;
                
                // Unlocking is one-way, and it compares lifetime earnings against the current
                // price, which has grown with earlier purchases.
                if (req && everEarned.read("pumpkins") >= Math.Abs(est.cost.read("pumpkins"))) est.locked = false;
                
                {


                    float q = est.yield * est.count;

                    for (int j = 0; j < powerups.Count; j++)
                    {
                        // Every powerup is marked unlocked whenever this loop runs.
                        powerups[j].locked = false; 
                        float fq = 0;
                        fq = powerups[j].count * powerups[j].powers.read(est.name);
                        // A powerup multiplies a building's income by count times its power for
                        // that building; a result of 0 or less leaves the income unchanged.
                        if (fq > 0) q *= fq;
                        
                    }
                    earnPerSecond+=q;
                }

                if (!est.locked) maxId = i;

            }
            // Shows every row up to the last unlocked one plus one locked preview row. With none
            // unlocked, -1 + 2 gives one row, and with templates 0 and 1 unlocked it gives 3.
            maxId = Math.Min(maxId + 2, templates.Count);

            if(maxId > oldMaxId && oldMaxId > 0) {
                // oldMaxId - 1 is the row that was the preview last frame. Going from 2 to 3 rows
                // reports templates[1], the one just unlocked.
                Console.WriteLine("unlocked: " + templates[oldMaxId-1].name);
            }

            // Converts the per-second rate into this frame's gain; 48 pumpkins per second over
            // 0.016 s adds 0.768.
            float thisSecond = earnPerSecond * elapsedSeconds;


            ressources.changeBy("pumpkins", thisSecond, 1f);
            everEarned.changeBy("pumpkins", thisSecond, 1f);
        }
        private void handle(Hotspot spot) {
            // A manual dig adds one pumpkin to both the balance and the lifetime total, so
            // clicking can unlock buildings too.
            if (spot.name == "dig" && spot.click) {
                ressources.changeBy("pumpkins", 1, 1f);
                everEarned.changeBy("pumpkins", 1, 1f);
            }

            if(spot.name == "log") {
                spot.textWrap = true;
                spot.textAlign = "left";
            }
            if (spot.name == "pumpkins") spot.caption = "pumpkins: " + format(ressources.read("pumpkins")) + "  (" + format(earnPerSecond, 0.1f) + "/s)";
            if (spot.name == "diamonds") spot.caption = "diamonds: " + ressources.read("diamonds").ToString();

            if (spot.type == "building") {
                Ressource bldg = templates[spot.id];
                bool canBuy = !bldg.locked && ressources.canPay(bldg.cost);
                spot.greyed = !canBuy;

                // Paying adds the negative cost, and the cost is then scaled, so it stays negative
                // while its magnitude grows.
                if (canBuy && spot.click) {
                    bldg.count++;
                    ressources.changeBy(bldg.cost, 1f);
                    bldg.cost.multiplyBy(buildingCostIncrease);
                }
                spot.caption = buildingDescription(bldg);
                spot.renderType = "button";

            }

            if (spot.type == "powerup") {
                Ressource pwrup = powerups[spot.id];
                bool canBuy = !pwrup.locked && ressources.canPay(pwrup.cost);
                // A once powerup can be bought a single time; it is greyed after that.
                if(pwrup.once && pwrup.count == 1) canBuy = false;
                spot.greyed = !canBuy;

                if (canBuy && spot.click) {
                    pwrup.count++;
                    ressources.changeBy(pwrup.cost, 1f);
                    
                }
                spot.caption = powerupDescription(pwrup);
                spot.renderType = "button";

            }


        }

        private string buildingDescription(Ressource bldg) {
            string s = "";
            // Locked rows hide the name but show the current price, which is stored negative and
            // so displays with a minus sign.
            if(bldg.locked) s+="??? " +  format(bldg.cost.read("pumpkins"));
            else s += bldg.name + " " + format(bldg.cost.read("pumpkins")) + " (+" + bldg.yield.ToString() + "/s)  count:" + bldg.count.ToString();
            return s;
        }

        private string powerupDescription(Ressource pwrup) {
            string s = "";
            if (pwrup.locked) s += "??? " + format(pwrup.cost.read("pumpkins"));
            else if(pwrup.count == 0) s+= pwrup.name + " " + format(pwrup.cost.read("pumpkins")) + " (*" + pwrup.yield.ToString() + ")";
            else s+= pwrup.name + " (*" + pwrup.yield.ToString() + ")";
            return s;
        }

        /// <summary>
        /// Truncates toward zero to a multiple of dec; -17.4 shows as -17, and with dec = 0.1,
        /// 12.37 becomes a multiple of 0.1 near 12.3.
        /// </summary>
        private string format(float f, float dec = 1) {
            return ((int)(f/dec)*dec).ToString();
        }

        private bool chance(float c) {
            return rnd.NextDouble() <= c;
        }

        public override void render(HWRenderer renderer) { 
            renderer.clearScreen(0.7f); 

            guiRenderer.render(guiView, renderer); }
    }
}
