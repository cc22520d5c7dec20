/*
 * Defines a point-and-click adventure as data for the AdvGame engine. The constructor packs the
 * scene images, and initStory registers one handler per scene, seeds the shared states table and
 * the fallback texts, then jumps to the first scene. Each handler adds image layers, defines
 * clickable areas and runs exec rule strings against the current command. A rule is a
 * ';'-separated string in which 'key?value' tests a state, 'key:value' or 'key?old:new' sets one,
 * 'command?verb target:done' matches the player's action and marks it handled, and 'msg:' and
 * 'nextScene:' queue text and a scene change. Puzzle progress lives only in states, so the order
 * of rules inside a handler decides which one claims a command.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;

namespace OTK3._apps.adv
{
    /// <summary>
    /// The puzzle route as encoded by the rules: open the gully with the wrench and fish the clown
    /// nose out with a hook tied to the cut line, swap it for the lever, raise the lattice, solve
    /// the doormat code with the knife from the boots, take the key from under the plant, light the
    /// beam, take the lit ticket, stamp it at the pier and ring the bell to reach the ferry and
    /// demofinal.
    /// </summary>
    class StoryWeentown : AdvGame
    {

        string sndMusicMenu = "234106__setuniman__piano-loop-1e71.wav";
        string sndMusicScene = "piano2.xps";


        public StoryWeentown()
        {
            // Only the pack sources below get this prefix; scene code passes the remainder, such
            // as p1\\p1001.png, so that remainder is the name both sides must share.
            path = "unpackedRessources\\";

            // Unlike the layer names, the music gets a full path under paths.ress rather than the
            // unpacked folder.
            playingMusic = paths.ress + "piano1.wav";

            // Collects all scene images into the pack assets.xpc. Every layer a scene adds
            // through getAsset or addLayer has to be listed here under the same relative path.
            pack.begin(false);
            pack.add(path + "blk.xpc");
            pack.add(path + "cursor.xpc");
            pack.add(path + "items.xpc");
            pack.add(path + "p0\\p0001.png");
            pack.add(path + "p0\\p0002.png");
            pack.add(path + "p0\\p0003.png");
            pack.add(path + "p0\\p0004.png");
            pack.add(path + "p0\\p0005.png");
            pack.add(path + "p1\\p1001.png");
            pack.add(path + "p1\\p1001_i1.png");
            pack.add(path + "p1\\p1002.png");
            pack.add(path + "p1\\p1002_i1.png");
            pack.add(path + "p1\\p1002_i2.png");
            pack.add(path + "p1\\p1003.png");
            pack.add(path + "p1\\p1003_i1.png");
            pack.add(path + "p1\\p1003_i2.png");
            pack.add(path + "p1\\p1003_i3.png");
            pack.add(path + "p1\\p1003a.png");
            pack.add(path + "p1\\p1004.png");
            pack.add(path + "p1\\p1004_i1.png");
            pack.add(path + "p1\\p1004_i2.png");
            pack.add(path + "p1\\p1005.png");
            pack.add(path + "p1\\p1005_i1.png");
            pack.add(path + "p1\\p1005a.png");
            pack.add(path + "p1\\p1006.png");
            pack.add(path + "p1\\p1006_i1.png");
            pack.add(path + "p1\\p1007.png");
            pack.add(path + "p1\\p1007_i1.png");
            pack.add(path + "p1\\p1007_i2.png");
            pack.add(path + "p2\\p2001.png");
            pack.add(path + "p2\\p2001_i1.png");
            pack.add(path + "p2\\p2001_i2.png");
            pack.add(path + "p2\\p2002.png");
            pack.add(path + "p2\\p2002_f.png");
            pack.add(path + "p2\\p2002_i1.png");
            pack.add(path + "p2\\p2003.png");
            pack.add(path + "p2\\p2003_i1.png");
            pack.add(path + "p2\\p2003_id.png");
            pack.add(path + "p2\\turmspitze.png");
            pack.add(path + "p2\\turmspitze_an.png");
            // Finishes the pack and gives its target under paths.ress, next to the music and click
            // sounds.
            pack.end(paths.ress + "assets.xpc");
        }

        /// <summary>
        /// Handler of the blk scene: it adds no layers or areas and at once sets command to 'go
        /// titel' and nextScene to titel, so blk acts as a blank step before the title.
        /// </summary>
        public void start(AdvScene scene)
        {
            string s = "titel";
            exec("command:go " + s + ";nextScene:" + s);
        }

        /// <summary>
        /// Builds or rebuilds the whole game: fallback texts, icons, scenes and states are each
        /// cleared before refilling, so calling it again restarts from the first scene instead of
        /// adding to an old run.
        /// </summary>
        public override void initStory()
        {
            Console.Clear();
            Console.WriteLine("weentown shorty\nsamplecoder 2021\nzfx halloween special");

            // Cleared first so that the stdComments.Add calls below do not meet keys left over
            // from an earlier call of initStory.
            stdComments.Clear();

            // The icon tile sheet comes from the pack under the same relative name used in the
            // constructor.
            texIcons = getAsset("items.xpc");
            iconTiles = 8;
            // 0 - Angelhaken, 1 - Krabbe, 2 - Clownsnase, 3 - T-Shirt, 
            // 4 - Schnur, 5 - Schraubenschlüssel, 6 - Hebel, 7 - Hut, 
            // 8 - Schlüssel, 9 - Schuhe,  10 - USE, 11 - MIT, 12 - GEH,
            // 13 - NIM, 14 - BLI, 15 - Zeitung, 16 - Messer, 17 - Ticket
            setIcons("fishhook;crab;clown nose;tshirt;fishing rope;wrench;lever;hat;key;boots;use;use with;go;take;look;newspaper;knife;ticket");


            // Each addScene pairs a scene name with its handler; the names are what 'go' areas and
            // nextScene refer to, so renaming one needs matching changes in every defArea and rule
            // that uses it.
            scenes.Clear();
            // blk is added first and is also the scene the final exec in this method moves to.
            addScene("blk", start, 2);
            addScene("titel", handleTitle, 5);
            addScene("far", handleFar, 6);
            addScene("med", handleMed, 4);
            addScene("near", handleNear, 2);
            addScene("demofinal", demoFinal, 5);
            addScene("ferry", ferry, 5);
            addScene("strand", handleStrand, 2);
            addScene("innenhof", handleInnenhof, 2);
            addScene("hinterhof", handleHinterhof, 2);
            addScene("nordturm unten", nordturmUnten, 2);
            addScene("turmzimmer", turmzimmer, 2);
            addScene("kanalisation", handleKanalisation, 2);
            addScene("gewoelbe", handleGewoelbe, 2);
            addScene("vorplatz", handleVorplatz, 2);
            addScene("pier", handlePier, 2);
            addScene("leuchtturm", handleLeuchtturm, 2);
            addScene("turmspitze", handleTurmspitze, 2);
            addScene("zwischenebene", handleZwischenebene, 2);
            addScene("terrassen", handleTerrassen, 2);
            addScene("empore", handleEmpore, 2);
            addScene("binocular", handleBinocular, 2);
            addScene("nische", handleNische, 2);
            addScene("suedturm", handleSuedturm, 2);

            // States are wiped before seeding so that no flag from a previous run, such as
            // lightbeam on or gap solved, survives a restart.
            states.Clear();

            // Seeds where each item and door starts; handlers later only test and move these
            // values, so a key missing here never matches a 'key?value' test.
            exec("crab:tube;lightbeam:off;fishhook:beach");
            // lever is set to inv here and set again to plant three lines further down; the later
            // call leaves it at plant, which is the value the hinterhof rule for fruit/1 tests.
            exec("wrench:floor;lever:inv;lattice:down;hat:chair;gully:closed;northdoor:closed");
            // key starts at mailbox here but the last seeding line sets key to plant, the value
            // vorplatz tests before showing the green areas.
            exec("lighthouse:locked;key:mailbox;readnote:false;note:unread");
            exec("roundlattice:closed");
            exec("rope:up;tshirt:up;lever:plant;clown nose:dirt");
            exec("boots:door;newspaper:floor");
            exec("x:unknown;gap:unknown;knife:boots;key:plant;ticket:floor");

            // Click sound path, set after the state seed and again on every restart.
            sndKlick = paths.ress + "button.xps";

            // Fallback reply used when no scene rule claims 'use mailbox'; '#' separates
            // alternative replies in the same way as in the scene messages.
            stdComments.Add("use mailbox", "Nein. Hier wohne ich nicht.#Nein. Fremde Briefkästen - das gehört sich nicht.#Nein. Das ist nicht meiner.#Nein, in fremder Post wühlen, das gibt nur Ärger.");
            //
            // (II) std comments fuer nicht verknuepfte Aktionen
            //      (Achtung! komisches Format) 
            //
            stdComments.Add("look mailbox", "Ein Briefkasten.");
            // Inside one alternative, '|' splits the text into parts, as in the door reply here.
            stdComments.Add("look door", "Eine Tür. Verschlossen.#Eine verschlossene Tür.#Eine Tür. Uuund ...|verschlossen. Natürlich.");
            stdComments.Add("look doorDist", "Eine Tür.");
            stdComments.Add("look lamp", "Eine Lampe.");
            stdComments.Add("look plant", "Eine Topfpflanze.#Eine einfache Pflanze.#Irgendeine Pflanze.#Hübsch, mit all diesen Pflanzen überall.");
            stdComments.Add("look chair", "Ein Stuhl.#Nein, ich will mich jetzt nicht ausruhen.");
            stdComments.Add("look bench", "Eine Bank.#Nein, ich will mich jetzt nicht ausruhen.#Lasse ich frei für die Rentnergang.");
            stdComments.Add("look boots", "Stiefel. Nicht meine Größe.");

            // Runs last so that scenes, icons and states all exist before the engine is sent to
            // blk.
            exec("command:go blk;nextScene:blk");
        }

        /// <summary>
        /// Supplies a reply for 'use with' actions that no rule in the current scene claimed,
        /// detected by command still holding a value other than done.
        /// </summary>
        public override void checkFails()
        {

            string mm = "";

            // Only 'use with' is covered here; other unclaimed verbs are left to the standard
            // comments or the engine.
            if (states.ContainsKey("command") && states["command"] != "done" && comm == "use with")
            {

                // Default text with six '#' alternatives, used when neither the item nor the spot
                // below has its own reply.
                mm = "Das geht so nicht.#Das macht keinen Sinn.#So funktioniert das nicht.#Es passiert ...\nnichts.#Das klappt nicht.#Keine Reaktion.";
                // item=crab; comm=use with; spot=human remains
                // item=key; comm=use with; spot=human remains
                // item=wrench; comm=use with; spot=human remains
                // item=key; comm=use with; spot=dustbin
                // item=crab; comm=use with; spot=dustbin
                // item=wrench; comm=use with; spot=dustbin
                // item=key; comm=use with; spot=apparatus
                // item=crab; comm=use with; spot=apparatus
                // item=wrench; comm=use with; spot=apparatus
                // item=crab; comm=use with; spot=doormat
                // item=crab; comm=use with; spot=chair
                // item=crab; comm=use with; spot=plant
                // item=hat; comm=use with; spot=plant
                // item=tshirt; comm=use with; spot=plant
                if (item == "crab") { mm = "Das interessiert die Krabbe nicht im Geringsten."; }
                // key and wrench share one reply, so a new metal item can reuse the same line.
                if (item == "key") { mm = "Der passt hier nicht."; }
                if (item == "wrench") { mm = "Der passt hier nicht."; }

                if (item == "clown nose") { mm = "Sähe lustig aus, aber ... nein."; }

                // Spot checks come after the item checks and overwrite mm, so the target wins:
                // crab used with dustbin gives the dustbin text, not the crab text.
                if (spot == "human remains") { mm = "Ein bisschen mit Würde, bitte."; }
                if (spot == "dustbin") { mm = "Das möchte ich eigentlich noch nicht entsorgen."; }
                if (spot == "apparatus") { mm = "Denke nicht dass das als Ticket durchgeht."; }

            }

            // mm stays empty when command is missing, done or not 'use with'; in that case
            // existing messages are left untouched.
            if (mm != "")
            {
                // Earlier messages are dropped so only this fallback reply is shown for the
                // unclaimed action.
                messages.Clear();
                addMessage(mm);
            }
        }

        private bool tryTake(string item, string location, string message = "")
        {
            return exec("command?take " + item + ":done;" +
                item + "?" + location + ":inv;msg:"  // don't judge me, quick and dirty
                + message);
        }

        /// <summary>
        /// Builds a look rule and returns exec's result; with an empty state it only matches the
        /// command, otherwise the item must also be in that state.
        /// </summary>
        private bool tryLook(string item, string state, string message)
        {
            if (state == "")
                return exec("command?look " + item + ":done;" +
                    "msg:" + message);

            // Example: tryLook("door", "closed", "A closed door.") gives "command?look
            // door:done;door?closed;msg:A closed door.", so the text only appears while the door
            // is closed.
            return exec("command?look " + item + ":done;" +
                item + "?" + state + ";msg:" + message);
        }

        /// <summary>
        /// A small self-contained scene pattern with a key, a door and a picture; it is not passed
        /// to addScene in initStory.
        /// </summary>
        private void testscreen(AdvScene scene)
        {
            scene.addLayer("testscreen.xpc");
            scene.addLayer("testscreen_items.xpc");

            scene.defArea("image", 0, "look|use with", -139, 130, 84, -98);

            // The door's verbs follow its state: closed offers look, use and use with; open offers
            // look and go.
            if (exec("door?closed"))
                scene.defArea("door", 0, "look|use|use with", 199, 169, 120, -329);
            else
                scene.defArea("door", 0, "look|go", 199, 169, 120, -329, 1);

            if (exec("key?floor"))
                scene.defArea("key", 0, "take", -174, -119, 69, -46, 1);

            tryLook("key", "floor", "A key.");
            tryTake("key", "floor", "I've got a key.");

            // The key is consumed and the door opened in one rule, and only when the key is in the
            // inventory and the door still closed.
            exec("command?use key with door:done;key?inv:kill;door?closed:open");
            exec("command?use door:done;door?closed;msg:the door is locked.");

            tryLook("image", "", "A portrait.");
            tryLook("door", "closed", "A closed door.");
            tryLook("door", "open", "Wonder where it leads to ...");

            // Walking through the open door restarts the whole story via initStory.
            if (exec("command?go door:done"))
                initStory();

        }


        /// <summary>
        /// First scene of the intro chain titel, far, med, near and strand; each intro scene offers
        /// a single go area to the next, except med and near which also add look areas.
        /// </summary>
        private void handleTitle(AdvScene scene)
        {
            scene.addLayer("p0\\p0001.png");
            scene.defArea("far", 0, "go", -38, 19, 78, -44);
        }

        private void handleFar(AdvScene scene)
        {
            scene.addLayer("p0\\p0002.png");
            scene.defArea("med", 0, "go", -57, 20, 75, -46);
        }

        /// <summary>
        /// Several rectangles share the name castle and index 0, so they act as one hotspot made of
        /// pieces; the same pattern repeats throughout.
        /// </summary>
        private void handleMed(AdvScene scene)
        {
            scene.addLayer("p0\\p0003.png");
            scene.defArea("castle", 0, "look", -100, -29, 229, -45);
            scene.defArea("castle", 0, "look", -74, 7, 146, -48);
            scene.defArea("castle", 0, "look", -56, 57, 24, -69);
            scene.defArea("castle", 0, "look", 1, 61, 24, -67);
            scene.defArea("castle", 0, "look", -15, 11, 25, -21);
            scene.defArea("castle", 0, "look", 111, -3, 18, -30);
            scene.defArea("sea", 0, "look", -162, -76, 354, -125);

            scene.defArea("near", 0, "go", -15, -53, 37, -20);

            // Eight '#' alternatives for one look; 'Was ist das?' appears twice.
            tryLook("castle", "", "Wo bin ich hier?" +
                "#Was ist das?" +
                "#Wie bin ich hierhergekommen?" +
                "#Was mache ich hier?" +
                "#Was ist das?" +
                "#Was geht hier vor?" +
                "#Wo kann ich am besten an Land gehen?" +
                "#Was ist das für eine psychedelische Musik?");
            tryLook("sea", "", "Spiegelglatt.|Seltsam unwirklich.");
        }

        /// <summary>
        /// Last intro scene before the island; its only way on is the go area to strand.
        /// </summary>
        private void handleNear(AdvScene scene)
        {
            scene.addLayer("p0\\p0004.png");

            scene.defArea("castle", 0, "look", -408, -94, 643, -158);
            scene.defArea("castle", 0, "look", 289, -30, 61, -219);
            scene.defArea("castle", 0, "look", -322, 1, 503, -128);
            scene.defArea("castle", 0, "look", -276, 165, 89, -180);
            scene.defArea("castle", 0, "look", -72, 184, 81, -210);
            scene.defArea("lighthouse", 0, "look", -75, 195, 49, -261);

            scene.defArea("strand", 0, "go", -58, -229, 9, -11);

            tryLook("castle", "", "Sieht aus wie ein Wasserschlos." +
                "#Alles dunkel." +
                "#Scheint völlig verlassen." +
                "#Alles dunkel." +
                "#Alles dunkel." +
                "#Wo kann ich am besten an Land gehen?");
            tryLook("lighthouse", "", "Ein Leuchtturm?");

        }

        private void demoFinal(AdvScene scene)
        {
            scene.addLayer("p0\\p0005.png");
            // The exit area starts at -960,-540 with extent 1920 by 1080, the largest rectangle
            // here; the same rectangle is used for the read note overlay in leuchtturm.
            scene.defArea("go", 0, "exit", -960, -540, 1920, 1080);
        }

        /// <summary>
        /// Landing scene: besides looks it holds the fishhook pickup and the crab puzzle, which
        /// depends on the newspaper blocking the tube here and on the crab rules in kanalisation.
        /// </summary>
        private void handleStrand(AdvScene scene)
        {
            scene.addLayer("p1\\p1001.png");
            scene.addLayer("p1\\p1001_i1.png");

            scene.defArea("innenhof", 0, "go", -150, 228, 156, -317);

            scene.defArea("ring", 0, "look|use with", -39, -138, 30, -31);

            scene.defArea("binoculars", 0, "look", 12, 140, 38, -48);

            scene.defArea("mailbox", 0, "look|use", -313, -123, 32, -38);
            scene.defArea("mailbox", 0, "look|use", -19, -20, 19, -30);

            scene.defArea("water", 0, "look|use with", -324, -224, 711, -45);

            // Area names 14, 11 and 42 are matched by the tryLook calls further down that answer
            // with house numbers.
            scene.defArea("14", 0, "look", -213, 12, 27, -25);
            scene.defArea("11", 0, "look", 211, 15, 13, -18);

            scene.defArea("light", 0, "look", -23, 29, 18, -18);

            scene.defArea("door", 0, "look", -276, 13, 54, -93);
            scene.defArea("door", 0, "look", 195, 13, 24, -92);

            scene.defArea("lamp", 0, "look", 165, -3, 20, -30);
            scene.defArea("lamp", 0, "look", -374, 20, 20, -35);
            scene.defArea("lamp", 0, "look", -320, 1, 34, -27);

            scene.defArea("writing", 0, "look", 24, 200, 44, -49);
            // Index 1 makes this a second hotspot of the same name, addressed as writing/1 in
            // commands, with its own text.
            scene.defArea("writing", 1, "look", -157, 165, 11, -28);

            scene.defArea("42", 0, "look", 91, 145, 13, -12);

            scene.defArea("chair", 0, "look", -140, -39, 27, -46);

            // fishhook
            if (exec("fishhook?beach"))
                scene.defArea("fishhook", 0, "take", -163, -177, 16, -9, 1);
            tryTake("fishhook", "beach", "Ein Angelhaken.");

            // crab
            scene.defArea("tube", 0, "look", 144, -161, 21, -18);
            // crab only reaches beach when looked at in kanalisation while the tube is free, so
            // this area appears only after that.
            if (exec("crab?beach"))
                scene.defArea("crab", 0, "take", 138, -185, 23, -14, 1);
            // With the newspaper in the tube the crab can be taken; without it, trying to take it
            // sends it from beach to tubeagain, back into the pipe in kanalisation.
            if (exec("newspaper?beach"))
                tryTake("crab", "beach", "Da ist sie ja wieder." + 
                    "\nDie Krabbe - Das Schweizer Taschenmesser der Gestrandeten!" +
                    "\n... hab ich dich!")
                ;
            else
                exec("command?take crab:done;crab?beach:tubeagain;msg:Da ist sie ja wieder, die Krabbe." +
                    "\nVerflixt, entwischt!")
                ;

            // newspaper
            if (exec("newspaper?beach"))
                scene.defArea("newspaper", 0, "look|take", 140, -155, 27, -27, 1);

            tryLook("ring", "", "Eine Anlegestelle" +
                "\nHier bin ich angekommen.|Es gibt wohl keinen Weg zurück." +
                "|Wo ist eigentlich mein Boot?" +
                "|Hatte ich überhaupt ein Boot?" +
                "\nDas wird alles immer mysteriöser.");

            tryLook("light", "", "Alles dunkel, nur hier brennt Licht. Seltsam.");
            tryLook("11", "", "Hausnummer 11.");
            tryLook("14", "", "Hausnummer 14.");
            tryLook("42", "", "Hausnummer 42.|Gibt es dort oben etwa Antworten auf alles?");
            tryLook("writing", "", "Hier steht \"Das ist kein Mond.\"|Na, wer weiß wo derjenige hingeschaut hat?");
            tryLook("writing/1", "", "Hier steht wohl irgendwas geschrieben. Aber das kann ich von hier unten nicht lesen.");
            tryLook("binoculars", "", "So ein Doppel-Fernrohr-Dings.");
            tryLook("water", "", "Kein Wind. Keine Welle. Als ob die Zeit stillsteht.");
            tryLook("tube", "", "Ein Abwasserrohr.");


            // Listed before the newspaper rule so 'use crab with tube' always gets the refusal and
            // never changes state.
            exec("command?use crab with tube:done;msg:Nein, die behalte ich.");
            exec("command?go innenhof:done;msg:Dann gehen wir mal rein ...");

            // newspaper is only at beach after being put into the tube, so taking it pulls it back
            // out and frees the tube again.
            tryTake("newspaper", "beach", "Eine zusammengeknüllte Zeitung. Nicht mehr lesbar. Ich nehme sie trotzdem mal mit.");

            // The newspaper goes from inv to beach, which blocks the tube; both the crab take rule
            // above and the kanalisation crab rules test newspaper?beach.
            exec("command?use newspaper with tube:done;newspaper?inv:beach;msg:Das Rohr ist verstopft. Ein Halloween-Streich - da wird sich jemand wundern ... hihihi.");
            tryLook("newspaper", "beach", "Das Rohr ist verstopft. Ein Halloween-Streich - da wird sich jemand wundern ... hihihi.");
        }

        /// <summary>
        /// Central courtyard: lever and lattice, the gully into the sewer, the skeleton blocking
        /// the stairs and the way to vorplatz all meet here.
        /// </summary>
        private void handleInnenhof(AdvScene scene)
        {
            scene.addLayer("p1\\p1002.png");
            scene.addLayer("p1\\p1002_i1.png");
            scene.addLayer("p1\\p1002_i2.png");

            scene.defArea("bench", 0, "look", -208, -87, 50, -65);

            // Read once before the areas are defined so the box and lever hotspots agree on one
            // value for this build.
            bool lever_mounted = exec("lever?mounted");

            // The empty box is only clickable until the lever is mounted; after that the lever
            // area takes its place.
            if (!lever_mounted)
                scene.defArea("box", 0, "look|use|use with", -245, -36, 29, -51);
            exec("command?use box:done;msg:Hier gibt's keinen Knopf zum Drücken.");

            // Lattice down shows the lattice and keeps vorplatz closed; raised, the same rectangle
            // becomes the go area to vorplatz and the lever is drawn at a different position.
            if (exec("lattice?down"))
            {
                scene.defArea("lattice", 0, "", -209, 125, 101, -283, 2);
                scene.defArea("lattice", 0, "look|use with", -196, 122, 88, -280);
                if (lever_mounted)
                    scene.defArea("lever", 0, "look|use", -228, -31, 27, -27, 1);
            } else
            {
                scene.defArea("vorplatz", 0, "go", -196, 122, 88, -280);
                if (lever_mounted)
                    scene.defArea("lever", 0, "look|use", -230, -65, 30, -27, 1);
            }

            scene.defArea("fruit", 0, "look|take|use with", -435, 69, -42, -41);
            scene.defArea("fruit", 0, "look|take|use with", -403, -5, -45, -40);
            scene.defArea("fruit", 0, "look|take|use with", -35, 5, -21, -21);
            scene.defArea("fruit", 0, "look|take|use with", 15, -35, -18, -17);
            scene.defArea("fruit", 0, "look|take|use with", 35, -19, -11, -18);
            scene.defArea("fruit", 0, "look|take|use with", 30, -78, -23, -15);
            scene.defArea("fruit", 0, "look|take|use with", -32, -61, -25, -21);
            scene.defArea("fruit", 0, "look|take|use with", -83, -80, 30, -22);

            scene.defArea("door", 0, "look", -400, 7, 57, -177);
            scene.defArea("door", 0, "look", -103, -20, 30, -110);

            // Index 1 of gully is the stuck cover; index 2, defined further down while the gully
            // is closed, is the one the wrench opens.
            scene.defArea("gully", 1, "look|use|use with", 3, -177, 116, -22);

            scene.defArea("mailbox", 0, "look|use", -157, -55, 47, -45);

            scene.defArea("chair", 0, "look", -453, -105, 84, -119);
            scene.defArea("plant", 0, "look", -295, -95, 83, -97);
            scene.defArea("plant", 0, "look", 17, -95, 52, -69);

            scene.defArea("7", 0, "look", -331, -1, 22, -30);
            scene.defArea("8", 0, "look", -123, -23, 15, -21);
            tryLook("7", "", "Hausnummer 7.");
            tryLook("8", "", "Hausnummer 8.");
            //
            // human remains
            //
            scene.defArea("human remains", 0, "look|use with", 87, 13, 61, -96);
            // Overlay areas draw the hat and shirt on the skeleton once they have been placed
            // there.
            if (exec("hat?skeleton"))
                scene.defArea("human remains", 0, "look|use with", 96, 25, 28, -25, 1);
            if (exec("tshirt?skeleton"))
                scene.defArea("human remains", 0, "look|use with", 87, 0, 42, -49, 1);

            // True only when both hat and tshirt have been put on the skeleton, which turns the
            // stair areas from look into go.
            bool shortRoute = exec("hat?skeleton;tshirt?skeleton");
            scene.defArea("zwischenebene", 0, (shortRoute ? "go" : "look"), 118, 270, 228, -192);
            scene.defArea("zwischenebene", 0, (shortRoute ? "go" : "look"), 127, 66, 218, -236);


            //
            // writing
            //
            scene.defArea("writing", 0, "look", -426, 154, 168, -83);
            scene.defArea("writing", 1, "look", -22, 214, 102, 55);
            scene.defArea("writing", 2, "look", 264, 162, 45, -29);
            tryLook("writing", "", "Hier steht \"Nicht die verbotenen Früchte pflücken!\"");
            tryLook("writing/1", "", "Irgendwas mit \"Nummer 9\" steht dort.|Was damit wohl gemeint ist?");
            tryLook("writing/2", "", "Irgendein Geschreibsel an der Wand. Das kann ich von hier unten nicht lesen.");
            
            // streetsign
            scene.defArea("streetsign", 0, "look", 309, 20, 48, -18);

            scene.defArea("strand", 0, "go", 330, 60, 51, -235);
            exec("command?look streetsign:done;msg:Ein Straßenschild. Irgendwas mit \"Strand\".");

            exec("command?use newspaper with human remains:done;msg:Der liest nichts mehr.");
            // Without both items the skeleton text reflects what is already on it, checking hat
            // before tshirt, and the stairs only give a refusal.
            if (!shortRoute)
            {
                if (exec("hat?skeleton"))
                    tryLook("human remains", "", "Cooler Typ. Aber immer noch gruselig.");
                else if (exec("tshirt?skeleton"))
                    tryLook("human remains", "", "Sieht schon besser aus mit Shirt. Aber - uuuuh, diese Augenhöhlen ...");
                else
                    tryLook("human remains", "", "Hat wohl von verbotenen Früchten genascht. Oder einfach aufgegeben." +
                        "|Aber was mich wirklich beschäftigt - warum musste das arme Geschöpf offensichtlich nackt sterben?");
                tryLook("zwischenebene", "", "Hier geht es nach oben." +
                    "\nAber an diesem gruseligen Skelett auf der Treppe wage ich mich nicht vorbei.");
            }
            else
            {
                tryLook("human remains", "", "Schick.");
                tryLook("zwischenebene", "", "Hier geht es nach oben.");
            }

            // Only closed shows the cover; unlocked and open both fail this test, so the sewer go
            // area appears as soon as the wrench has unlocked it.
            if (exec("gully?closed"))
            {
                scene.defArea("gully", 2, "look|use|use with", -147, -210, 143, -23);

            } else
                scene.defArea("kanalisation", 0, "go", 2, -206, -187, -46, 1);

            scene.defArea("hinterhof", 0, "go", -286, -246, 575, -23);

            tryLook("fruit", "", "Sieht giftig aus. Die fasse ich sicher nicht an.| Man sieht ja was passiert ...");

            exec("command?take fruit:done;msg:Die soll man nicht pflücken. Hab ich gelesen.");
            exec("command?use clown nose with fruit:done;msg:Sieht fast genauso aus wie die Clownsnase.");
    
            tryLook("lattice", "", "Ein Fallgitter. Da komme ich nicht durch.");
            tryLook("lever", "", "Na, was wird der wohl betätigen ...?");
            tryLook("box", "", "Eine Box. Sieht so aus als fehlt da etwas.");

            tryLook("gully/1", "", "Ein Kanaldeckel. Ich möchte da nicht wirklich runter.");
            tryLook("gully/2", "", "Ein Kanaldeckel. Ich möchte da nicht wirklich runter.");

            // Mounting moves the lever from inv to mounted, which removes the box area and shows
            // the lever on the next build.
            exec("command?use lever with box:done;lever?inv:mounted");
            // Once one of these two rules marks the command done the other no longer matches, so
            // one use flips the lattice once instead of back again; swapping the state tests keeps
            // this, but merging them into one rule would not.
            exec("command?use lever:done;lattice?down:up");
            exec("command?use lever:done;lattice?up:down");
            
            // gully/1 never opens: every rule for it only returns a message.
            exec("command?use wrench with gully/1:done;msg:Scheint zu klemmen.");
            // wrench?inv:inv keeps the wrench in the inventory while the gully goes from closed to
            // unlocked; a later use of gully/2 then sets it to open.
            exec("command?use wrench with gully/2:done;wrench?inv:inv;gully?closed:unlocked;msg:Der passt. Offen.\nMuss ich da jetzt runter?");
            exec("command?use gully/2:done;gully?unlocked:open");
            exec("command?use gully/1:done;msg:So bekomme ich den nicht auf.");
            exec("command?use gully/2:done;gully?closed;msg:So bekomme ich den nicht auf.");
            // aus hinterhof
            exec("command?use hat with human remains:done;hat?inv:skeleton");
            exec("command?use tshirt with human remains:done;tshirt?inv:skeleton");
            exec("command?use clown nose with human remains:done;clown nose?inv;msg:Nein, ein bischen Respekt behalten wir uns noch.");
        }

        /// <summary>
        /// Back yard: the washing line, the shirt, the lever hidden among the fruit and the way to
        /// the north tower.
        /// </summary>
        private void handleHinterhof(AdvScene scene)
        {
            // The base image swaps to the lit version while the lighthouse beam is on; the item
            // layers stay the same.
            scene.addLayer(exec("lightbeam?on") ? "p1\\p1003a.png" : "p1\\p1003.png");
            scene.addLayer("p1\\p1003_i1.png");
            scene.addLayer("p1\\p1003_i2.png");
            scene.addLayer("p1\\p1003_i3.png");

            scene.defArea("innenhof", 0, "go", -96, 217, 39, -82);
            scene.defArea("innenhof", 0, "go", -108, 269, 30, -54);

            // While the shirt still hangs, the tied line is usable; once cut, a take area for the
            // line and the shirt on the ground replace it.
            if (exec("tshirt?up"))
            {
                scene.defArea("rope", 0, "look|use|use with", -100, 171, 38, -79, 2);
            scene.defArea("waesche", 3, "look", -102, 171, 141, -29, 2);
            }
            if (exec("rope?floor"))
            {
                scene.defArea("rope", 0, "take|use with", -73, 72, 105, 82, 3);
            }
            if (exec("tshirt?floor"))
            {
                scene.defArea("tshirt", 0, "take", -55, 109, 32, -26, 1);
            }
            scene.defArea("waesche", 0, "look", -155, 229, 190, -43);
            scene.defArea("waesche", 1, "look", -129, 152, 179, -31);
            scene.defArea("rope", 1, "look|use|use with", -141, 184, 18, -18);
            scene.defArea("rope", 1, "look|use|use with", -105, 106, 12, -19);
            
            scene.defArea("fruit", 0, "look|take", -30, 87, 29, 33);
            scene.defArea("fruit", 0, "look|take", 0, 120, 29, -37);
            scene.defArea("fruit", 0, "look|take", -86, 62, 46, -43);
            scene.defArea("fruit", 0, "look|take", -88, -25, 27, -30);
            scene.defArea("fruit", 0, "look|take", 95, -27, 32, -29);
            scene.defArea("fruit", 0, "look|take", -107, -109, 27, -22);

            scene.defArea("mailbox", 0, "look|use", -107, -27, 28, -29);
            scene.defArea("boots", 0, "look", -99, 16, 23, -26);

            scene.defArea("nordturm unten", 0, "go", 90, -125, 241, -143);

            // The fruit/1 spot becomes the clown nose after the swap, so the same rectangle
            // changes name and index with state.
            if (exec("clown nose?plant"))
                scene.defArea("clown nose", 1, "look", -63, 33, 11, -11, 1);
            else
                scene.defArea("fruit", 1, "look|take|use with", -63, 33, 11, -11);
            tryLook("fruit", "", "Sieht giftig aus. Die fasse ich sicher nicht an.");

            exec("command?take fruit:done;msg:Die soll man nicht pflücken. Hab ich irgendwo gelesen.");
            exec("command?use clown nose with fruit:done;msg:Sieht fast genauso aus wie die Clownsnase.");

            tryLook("fruit/1", "", "Die hier sieht irgendwie anders aus als die anderen Früchte." +
                "|Ist das eine Holzkugel?");

            exec("command?take fruit/1:done;msg:Man soll aber nichts pflücken. Stand an der Wand.");
            // Needs both the lever still in the plant and the clown nose in inv: the lever goes to
            // inv and the nose takes its place in the plant.
            exec("command?use clown nose with fruit/1:done;lever?plant:inv;clown nose?inv:plant;msg:Das ist keine Frucht. Das ist eine Art ... Hebel? Mit rotem Knauf." +
                "|Wenn ich stattdessen die Clownsnase reinstecke, fällt es nicht auf dass ich ihn mitgenommen habe.");

            tryLook("clown nose/1", "", "Hihihi. Die Clownsnase.|Hihi.");

            tryLook("waesche", "", "Wäschestücke auf der Leine.");
            tryLook("waesche/1", "", "Wäschestücke auf der Leine.");
            tryLook("waesche/3", "", "Wäschestücke auf der Leine.");

            tryLook("rope", "up", "Eine Spannleine.");
            tryLook("rope/1", "", "Eine Spannleine.");
            exec("command?use crab with rope/1:done;msg:Da komme ich nicht ran.");
            exec("command?use rope/1:done;msg:Da komme ich nicht ran.");

            exec("command?use rope:done;rope?up;msg:Den Knoten kann ich nicht lösen.");
            // The crab cuts the line: rope and tshirt both go from up to floor, after which the
            // shirt can be taken.
            exec("command?use crab with rope:done;rope?up:floor;tshirt?up:floor;msg:Schnipp Schnapp - ab.");
            tryLook("tshirt", "floor", "Ein T-Shirt ist heruntergefallen.");
            tryTake("tshirt", "floor", "Ein T-Shirt.");
            exec("command?take rope:done;msg:Die Leine lasse ich mal liegen bis mir einfällt was ich damit basteln könnte.");
            // Combines the fishhook and the fallen line into fishing rope in inv; both source
            // items are set to kill, and the new item is what reaches the clown nose in
            // kanalisation.
            exec("command?use fishhook with rope:done;rope?floor:kill;fishhook?inv:kill;fishing rope:inv;msg:Eine feine Fisch-Leine. Kann ich sicher gut gebrauchen.");
        }

        /// <summary>
        /// North tower base: wrench and newspaper pickups, and the door that opens when looked at.
        /// </summary>
        private void nordturmUnten(AdvScene scene)
        {
            scene.addLayer("p1\\p1004.png");
            scene.addLayer("p1\\p1004_i1.png");
            scene.addLayer("p1\\p1004_i2.png");

            // The light overlay only shows while the beam is on.
            if (exec("lightbeam?on"))
                scene.defArea("light", 0, "", 120, 81, 358, 189, 1);

            scene.defArea("hinterhof", 0, "go", -475, -150, 471, -119);
            scene.defArea("hinterhof", 0, "go", -463, -267, -16, 537);

            scene.defArea("fruit", 0, "look|take|use with", -459, 107, 16, -20);
            scene.defArea("fruit", 0, "look|take|use with", -419, 74, 18, -19);

            // The area shows for floor or seen, but the take rule below only moves the newspaper
            // from floor.
            if (exec("newspaper?floor") || exec("newspaper?seen"))
                scene.defArea("newspaper", 0, "take",-91, -18, 65, -59, 2);

            scene.defArea("writing", 0, "look", -374, -132, 399, -63);

            scene.defArea("5", 0, "look", 187, 218, -34, -46);

            // Looking at the door sets northdoor from closed to open, so from the next build the
            // door area is replaced by the go area to turmzimmer.
            if (exec("northdoor?closed"))
            {
                scene.defArea("door", 0, "look", 70, 218, 87, -253);
            } else
            {
                scene.defArea("turmzimmer", 0, "go", 69, 224, 85, -264, 2);
            }
            exec("command?look door:done;northdoor?closed:open;msg:Eine Tür. Verschl ... oh!");

            tryLook("writing", "", "Hier steht \"Schau nicht zurück.\"");
            tryLook("5", "", "Hausnummer 5");

            // The wrench starts at floor; after tryTake moves it to inv, the area is no longer
            // defined.
            if (exec("wrench?floor"))
                scene.defArea("wrench", 0, "take", -400, -39, -60, -84, 2);
            tryTake("wrench", "floor", "Ein Schraubenschlüssel. Wo der wohl passt?");

            tryLook("fruit", "", "Sieht giftig aus. Die fasse ich sicher nicht an.");
            exec("command?take fruit:done;msg:Die soll man nicht pflücken. Hab ich irgendwo gelesen.");
            exec("command?use clown nose with fruit:done;msg:Sieht fast genauso aus wie die Clownsnase.");

            tryTake("newspaper", "floor", "EIN GEHIRN ?!?" +
                "|Nein, nur eine zusammengeknüllte Zeitung. Nicht mehr lesbar.\nIch nehme sie trotzdem mal mit.");
        }

        /// <summary>
        /// Tower room that stays dark until the lighthouse beam has been switched on.
        /// </summary>
        private void turmzimmer(AdvScene scene)
        {
            // lit is true when the light beam is on, which shows the lit room with the ticket.
            bool lit = exec("lightbeam?on");
            scene.addLayer(lit ? "p1\\p1005a.png" : "p1\\p1005.png");
            scene.addLayer("p1\\p1005_i1.png");

            scene.defArea("nordturm unten", 0, "go", -150, -225, 303, -40);
            // The lit version adds a second exit area and the ticket; the dark version only offers
            // looks at the darkness.
            if (lit)
            {
                scene.defArea("nordturm unten", 0, "go", 21, -107, 75, -59);

                // The ticket starts at floor, so it can be taken once the room is lit; the pier
                // then needs it in inv.
                if (exec("ticket?floor"))
                    scene.defArea("ticket", 0, "look|take", -19, -124, 23, -17, 1);
                tryLook("ticket", "floor", "Ein Ticket. Sieht neu aus.");
                tryTake("ticket", "floor", "Ein Fährticket. Nicht entwertet." +
                    "|Ob ich damit irgendwie von der Insel entkommen kann?");
            } else {
                scene.defArea("darkroom", 0, "look", -129, 84, 258, -254);
                scene.defArea("darkroom", 0, "look", -76, 193, 162, -113);
                tryLook("darkroom", "", "Alles dunkel, ich kann nicht viel erkennen.");
            }
        }

        /// <summary>
        /// Sewer below the gully: ladder back up, the clown nose in the dirt, the crab in its pipe
        /// and the round lattice to gewoelbe.
        /// </summary>
        private void handleKanalisation(AdvScene scene)
        {
            scene.addLayer("p1\\p1006.png");
            scene.addLayer("p1\\p1006_i1.png");

            scene.defArea("ladder", 0, "go", -440, 231, 69, -389);

            scene.defArea("writing", 0, "look", -309, 76, 181, -152);
            scene.defArea("scratches", 0, "look", -135, 128, 50, -103);

            // roundlattice is seeded as closed and only this scene reads it; while closed the
            // rectangle is a look area, otherwise a go area to gewoelbe.
            if (exec("roundlattice?closed"))
            {
                scene.defArea("roundlattice", 0, "look", 59, 0, 161, -163, 1);
            } else
            {
                scene.defArea("gewoelbe", 0, "go", 59, 0, 161, -163);
            }
            scene.defArea("nowhere", 0, "look", 243, 0, 44, -163, 1);
            if (exec("clown nose?dirt"))
                scene.defArea("clown nose", 0, "look|take|use with", 124, -238, 32, -19, 1);
            scene.defArea("crap", 0, "look|take|use with", -213, -214, 32, -13);
            scene.defArea("crap", 0, "look|take|use with", -168, -228, 22, -21);
            scene.defArea("crap", 0, "look|take|use with", -306, -225, 68, -14);
            scene.defArea("crap", 0, "look|take|use with", -301, -249, 50, -5);
            scene.defArea("crap", 0, "look|take|use with", -96, -208, 12, -20);
            scene.defArea("crap", 0, "look|take|use with", -43, -238, 27, -11);
            scene.defArea("crap", 0, "look|take|use with", -70, -251, 44, -13);
            scene.defArea("crap", 0, "look|take|use with", 160, -179, 27, -10);
            scene.defArea("crap", 0, "look|take|use with", 193, -211, 18, -11);
            scene.defArea("crap", 0, "look|take|use with", 151, -205, 16, -8);
            scene.defArea("crap", 0, "look|take|use with", -38, -203, 25, -10);
            scene.defArea("crap", 0, "look|take|use with", 37, -187, 12, -8);
            scene.defArea("crap", 0, "look|take|use with", 55, -209, 36, -38);
            scene.defArea("crap", 0, "look|take|use with", 20, -227, 21, -8);
            scene.defArea("crap", 0, "look|take|use with", 116, -223, 18, -6);
            scene.defArea("crap", 0, "look|take|use with", 113, -203, 18, -9);
            scene.defArea("crap", 0, "look|take|use with", 187, -247, 21, -12);
            scene.defArea("crap", 0, "look|take|use with", 75, -192, 24, -9);
            scene.defArea("crap", 0, "look|take|use with", -193, -256, 32, -12);

            scene.defArea("tube", 0, "look", 371, -153, 81, -101);
            // tube and tubeagain both show the crab in the pipe at the same spot.
            if (exec("crab?tube"))
                scene.defArea("crab", 0, "look", 371, -211, 54, -35, 1);
            if (exec("crab?tubeagain"))
                scene.defArea("crab", 0, "look", 371, -211, 54, -35, 1);
            tryLook("roundlattice", "", "Das lässt sich nicht bewegen.");
            tryLook("nowhere", "", "Hier geht es nicht weiter.");

            // ladder is not a scene name, so this rule sets nextScene to innenhof explicitly.
            exec("command?go ladder:done;nextScene:innenhof");

            tryLook("tube", "", "Ein Rohr. Wen wundert's, hier unten.");
            // With the tube blocked the crab can only go from tube to tubeagain and stays visible;
            // with it free, looking sends it from tube or tubeagain to beach, where the strand
            // rules handle it.
            if (exec("newspaper?beach"))
            {
                exec("command?look crab:done;crab?tube:tubeagain;msg:EIN MONSTER? Nein, ich glaube es ist nur eine Krabbe.");
                exec("command?look crab:done;crab?tubeagain;msg:Eine Krabbe. Nicht ranzukommen.");
            }
            else
            {
                exec("command?look crab:done;crab?tube:beach;msg:EIN MONSTER? Nein, ich glaube es war nur eine Krabbe. Jetzt habe ich sie verscheucht.");
                exec("command?look crab:done;crab?tubeagain:beach;msg:Die Krabbe. Weg ist sie. Scheues Tier.");
            }

            exec("command?take crap:done;msg:Ich greif da bestimmt nicht rein!");
            exec("command?take clown nose:done;clown nose?dirt;msg:Ich greif da bestimmt nicht rein!");

            exec("command?use fishhook with clown nose:done;msg:So komme ich da noch nicht ran.");
            exec("command?use fishhook with crap:done;msg:So kann ich das nicht rausfischen.");
            exec("command?use fishhook with crab:done;msg:So komme ich da nicht ran.");
            exec("command?use fishing rope with crap:done;msg:Das werde ich nicht da rausfischen!");

            tryLook("crap", "", "Was zum ..." +
                "#Iiiiieh!" +
                "#Ich will gar nicht wissen was das mal war." +
                "#Ich glaube, es hat sich gerade bewegt." +
                "#Es riecht so, wie es aussieht.");

            tryLook("clown nose", "", "Ist das ... eine Clownsnase? Wie kommt die denn hierher?");

            // Requires the clown nose still in the dirt; it goes to inv and the fishing rope is
            // set to kill, so the rope is used up here.
            exec("command?use fishing rope with clown nose:done;clown nose?dirt:inv;fishing rope:kill;msg:Tatsächlich eine Clownsnase." +
                "\nWarum nochmal habe ich die aus dem Dreck gefischt?");

            tryLook("writing", "", "\"Etwas lebt hier unten.\" - ja, so ziemlich alles, wenn ich mir das hier so ansehe.");
            tryLook("scratches", "", "Ich bin mir sicher, dafür gibt es eine völlig harmlose Erklärung." +
                "|Hoffe ich.");
            exec("command?use crab with tube:done;msg:Nein, die behalte ich.");
        }

        /// <summary>
        /// Vault behind the round lattice with two looks and the way back to the sewer.
        /// </summary>
        private void handleGewoelbe(AdvScene scene)
        {
            scene.addLayer("p1\\p1007.png");

            scene.defArea("kanalisation", 0, "go", -80, -115, 39, -74);

            scene.defArea("mailbox", 0, "look", 101, -108, 38, -43);
            scene.defArea("number", 0, "look", 28, 17, 14, -21);
        }

        /// <summary>
        /// Forecourt outside the lattice: the doormat code, the X, the wall gap and the hidden key,
        /// plus paths to pier and lighthouse.
        /// </summary>
        private void handleVorplatz(AdvScene scene)
        {
            scene.addLayer("p2\\p2001.png");
            scene.addLayer("p2\\p2001_i1.png");
            scene.addLayer("p2\\p2001_i2.png");

            scene.defArea("gully", 0, "look", -95, -210, 30, -16);

            scene.defArea("plant", 0, "look", 10, 159, 41, -84);
            scene.defArea("empore", 0, "look", 226, 168, 162, -82);

            scene.defArea("innenhof", 0, "go", 123, -29, 105, -140);

            scene.defArea("pier", 0, "go", -445, -87, -34, -178);
            scene.defArea("leuchtturm", 0, "go", 388, -258, 90, 528);
            scene.defArea("leuchtturm", 0, "go", 208, -210, 213, -33);

            scene.defArea("dustbin", 0, "look|use", 137, -151, 22, -39);
            scene.defArea("chair", 0, "look", 165, -147, 34, -43);
            scene.defArea("plant", 0, "look", -71, -102, 39, -49);
            scene.defArea("plant", 0, "look", -31, -115, 32, -34);
            scene.defArea("plant", 0, "look", 20, -129, 33, -53);
            scene.defArea("plant", 0, "look", 50, -130, 44, -52);
            scene.defArea("plant", 0, "look", -444, -86, 69, -130);
            scene.defArea("mailbox", 0, "look|use", -210, -143, 32, -39);
            scene.defArea("door", 0, "look", -268, -121, 43, -79);
            scene.defArea("boots", 0, "look", -241, -177, 20, -25);
            scene.defArea("chair", 0, "look", 313, -138, 26, -42);
            scene.defArea("lamp", 0, "look", 70, -96, 21, -18);
            scene.defArea("lamp", 0, "look", 312, -104, 26, -22);

            scene.defArea("nr2", 0, "look", -220, -117, 13, -17);
            scene.defArea("nr3", 0, "look", 260, -98, 15, -14);
            scene.defArea("nr4", 0, "look", 26, -89, 15, -15);
            scene.defArea("nr4a", 0, "look", -11, -87, 15, -13);
            tryLook("nr2", "", "Hausnummer 2.");
            tryLook("nr3", "", "Hausnummer 3.");
            tryLook("nr4", "", "Hausnummer 4.");
            tryLook("nr4a", "", "Hausnummer 4a.");

            scene.defArea("sign", 0, "look", -396, -84, 54, -47);
            // The doormat area uses a different last argument once the gap is known or solved.
            if (exec("gap?known") || exec("gap?solved"))
            {
                scene.defArea("doormat", 0, "look|use", -275, -213, 75, -18, 2);
            } else
            {
                scene.defArea("doormat", 0, "look|use", -275, -213, 75, -18, 1);
            }
            scene.defArea("x", 0, "look", -299, -78, 10, -12);

            // The stones hint only appears after both the doormat code and the X have been seen.
            if (exec("gap?known;x?known"))
            {
                scene.defArea("stones", 0, "look", -313, -75, 138, -45);
                scene.defArea("stones", 0, "look", -314, -78, 43, -103);
                tryLook("stones", "", "x3u1r - hm, hat das irgendwas mit diesem X und den Steinreihen zu tun? Aber was?");
            }
            // The gap hotspot exists when x is known and the gap is known or solved.
            if (exec("gap?solved;x?known") || exec("gap?known;x?known"))
            {
                scene.defArea("gap", 0, "look|use|use with", -290, -120, 8, -19);
            }
            // The two green spots only appear after the gap is solved and while the key is still
            // under the plant.
            if (exec("gap?solved;key?plant"))
            {
                scene.defArea("green1", 0, "look", -424, -207, 34, -11);
                scene.defArea("green2", 0, "look", -426, -168, 41, -10);
            }
            tryLook("sign", "", "Willkommen in Weentown.|Na, sehr einladend sieht es um diese Zeit ja nicht gerade aus.");
            tryLook("gully", "", "Ein Gully. Aber da passe ich nun wirklich nicht rein!");
            tryLook("dustbin", "", "Ein Mülleimer.");
            tryLook("empore", "", "Sicher eine schöne Aussicht von dort oben. Unter anderen Umständen.");

            exec("command?use dustbin:done;msg:Nur ein paar entwertete Fährtickets Die brauche ich nicht. Ansonsten gähnende Leere. Wie überall hier.");
            // Looking at the X sets x to known, the second half of the condition for the stones
            // and the gap.
            exec("command?look x:done;x:known;msg:Da hat jemand ein X hingekritzelt. Wohl kein Spruch eingefallen?");
            exec("command?look doormat:done;gap?known;msg:Auf der Rückseite steht etwas.\n\"x3u1r\"|Was das nun wieder bedeutet?;gap:known");
            tryLook("doormat", "", "Eine Fußmatte.");
            // Using the doormat moves the gap from unknown to known; the line after answers once
            // it is already solved.
            exec("command?use doormat:done;msg:Auf der Rückseite steht etwas.\n\"x3u1r\"|Was das nun wieder bedeutet?;gap?unknown:known");
            exec("command?use doormat:done;msg:Das habe ich schon gelöst.;gap?solved");

            // Without the knife, look and use leave the gap known and only report that something
            // is stuck; the knife rule consumes the knife and sets gap to solved.
            if (exec("gap?known;x?known"))
            {
                exec("command?look gap:done;gap?known:known;msg:Verstehe - x3u1r - Vom X aus 3 Steine nach unten, 1 nach rechts. Da steckt tatsächlich irgendwas in der Mauerritze!|Aber es steckt fest.");
                exec("command?use gap:done;gap?known:known;msg:Verstehe - x3u1r - Vom X aus 3 Steine nach unten, 1 nach rechts. Da steckt tatsächlich irgendwas in der Mauerritze!|Aber es steckt fest.");
                exec("command?use knife with gap:done;knife?inv:kill;gap?known:solved;msg:Verstehe - x3u1r - Vom X aus 3 Steine nach unten, 1 nach rechts. Da steckt tatsächlich irgendwas in der Mauerritze!|Das Messer ist futsch, aber den Zettel hab ich.|\n\"Unterm Grünen.\"\nHmmm ...");
            }
            tryLook("gap", "solved", "\"Unterm Grünen.\" Stand auf dem Zettel.");
            exec("command?use gap;gap?solved;msg:\"Unterm Grünen.\" Stand auf dem Zettel.");

            // Only green1 yields the key, moving it from plant to inv; green2 has only a message.
            exec("command?look green1:done;key?plant:inv;msg:Unterm Grünen ...|Tatsächlich, der Ersatzschlüssel!");
            exec("command?look green2:done;key?plant;msg:Unterm Grünen ...|Hm, nichts zu finden.");
        }

        /// <summary>
        /// Lighthouse entrance: the door the key unlocks, the hat on the chair, the note and the
        /// boots with the knife.
        /// </summary>
        private void handleLeuchtturm(AdvScene scene)
        {
            scene.addLayer("p2\\p2003.png");
            scene.addLayer("p2\\p2003_i1.png");
            scene.addLayer("p2\\p2003_id.png");

            scene.defArea("vorplatz", 0, "go", -242, -167, 478, -94);

            // The key rule below turns lighthouse from locked to unlocked, which swaps the door
            // area for the go area up to turmspitze.
            if (exec("lighthouse?locked"))
            {
                scene.defArea("door", 0, "look|use with", 83, -17, 34, -39);
            } else
            {
                scene.defArea("turmspitze", 0, "go", 81, -13, 38, -49, 1);
            }

            scene.defArea("doormat", 0, "look|use", 69, -72, 34, -18);
            scene.defArea("nr1", 0, "look", 117, -36, 10, -12);
            scene.defArea("note", 0, "look", 118, -50, 15, -13);
            scene.defArea("boots", 0, "look", 97, -50, 17, -24);
            scene.defArea("lamp", 0, "look", 50, -18, 24, -24);

            tryLook("doormat", "", "Eine Fußmatte.");
            // The chair rectangle shows the hat while it is there and becomes a plain chair once
            // tryTake has moved it to inv.
            if (exec("hat?chair"))
                scene.defArea("hat", 0, "take", 33, -47, 30, -39, 1);
            else
                scene.defArea("chair", 0, "look", 33, -47, 30, -39);
            // While readnote is true the note covers the whole frame; any click on it is a look at
            // note, which the second note rule uses to close it.
            if (exec("readnote?true"))
                scene.defArea("note", 0, "look", -960, -540, 1920, 1080, 2);

            tryLook("nr1", "", "Hausnummer 1.");
            exec("command?use doormat:done;msg:Darunter ist ...|Nichts.\nWäre ja auch zu einfach gewesen.");
            tryTake("hat", "chair", "");
            exec("command?use key with door:done;key?inv:kill;lighthouse?locked:unlocked;msg:Der Schlüssel passt.");

            // The two rules toggle readnote: the first sets false to true, and because it marks
            // the command done the second only runs when readnote was already true and resets it.
            exec("command?look note:done;readnote?false:true;note:read");
            exec("command?look note:done;readnote?true:false");

            // Looking at the boots moves the knife from boots to inv, the item the gap in vorplatz
            // needs.
            exec("command?look boots:done;knife?boots:inv;msg:Nicht meine Größe, aber ...|Ein altes Messer steckt im Stiefel.|Böser Halloween-Streich, oder gehört das hier zur Standardausrüstung?|Mir ist irgendwie keine der beiden Varianten recht.");
        }

        /// <summary>
        /// Pier with ticket stamper and bell; the stamped ticket and the bell lead to the ferry.
        /// </summary>
        private void handlePier(AdvScene scene)
        {
            scene.addLayer("p2\\p2002.png");
            scene.addLayer("p2\\p2002_i1.png");

            scene.defArea("vorplatz", 0, "go", -114, -212, 594, -57);
            scene.defArea("vorplatz", 0, "go", 359, -255, 119, 525);

            // Shows the stamper holding the ticket once it has been fed.
            if (exec("ticket?apparatus"))
                scene.defArea("appArea", 0, "", -434, -27, 164, -217, 1);

            scene.defArea("apparatus", 0, "look|use", -390, -106, 84, -130);
            scene.defArea("bell", 0, "use", -301, -153, 51, -45);
            scene.defArea("bell", 0, "look", -305, 165, 86, -95);
            scene.defArea("cable", 0, "look", -117, 98, 109, -63);
            scene.defArea("cable", 0, "look", -73, 73, 129, -81);
            scene.defArea("cable", 0, "look", -9, 39, 134, -82);
            scene.defArea("cable", 0, "look", 55, 1, 133, -81);
            scene.defArea("cable", 0, "look", 123, -28, 131, -84);
            scene.defArea("ticket", 0, "look|take", 33, -155, 18, -14);
            scene.defArea("ticket", 0, "look|take", 50, -159, 24, -17);
            scene.defArea("ticket", 0, "look|take", 239, -162, 19, -17);
            scene.defArea("ticket", 0, "look|take", 289, -213, 26, -18);
            scene.defArea("ticket", 0, "look|take", -65, -244, 37, -21);

            tryLook("cable", "", "Ein Stahlseil. Straff gespannt. Etwa von einer Fähre?");
            tryLook("bell", "", "Eine Glocke. Kann man damit vielleicht die Fähre rufen?");
            // While the ticket still lies in turmzimmer (floor) the bell only gives a refusal.
            exec("command?use bell:done;ticket?floor;msg:DONG!|Nichts.|Ohne gültiges Ticket kommt da wohl auch niemand.");
            tryLook("ticket", "", "Ein Fährticket. Entwertet.");
            exec("command?take ticket:done;msg:Wenn, dann benötige ich ein gültiges Ticket.");
            tryLook("apparatus", "", "Scheint ein Ticketentwerter zu sein.");
            // Feeding moves the ticket from inv to apparatus; the bell rules below test exactly
            // that state.
            exec("command?use ticket with apparatus:done;ticket?inv:apparatus;msg:Er hat's gefressen!");
            exec("command?use apparatus:done;msg:Ich benötige ein gültiges Ticket.");
            // With the ticket in the stamper, using the bell or using the ticket with it sets
            // nextScene to ferry.
            exec("command?use bell:done;ticket?apparatus;msg:DONG!;nextScene:ferry");
            exec("command?use ticket with bell:done;ticket?apparatus;msg:DONG!;nextScene:ferry");
        }

        /// <summary>
        /// Ferry arrival, whose only area leads to demofinal.
        /// </summary>
        private void ferry(AdvScene scene)
        {
            scene.addLayer("p2\\p2002_f.png");

            scene.defArea("demofinal", 0, "go", -62, 48, 304, -142);
        }

        /// <summary>
        /// Lamp room whose image and button both follow the lightbeam state.
        /// </summary>
        private void handleTurmspitze(AdvScene scene)
        {
            if (exec("lightbeam?on"))
            {
                scene.addLayer("p2\\turmspitze_an.png");
            } else
            {
                scene.addLayer("p2\\turmspitze.png");
            }

            scene.defArea("leuchtturm", 0, "go", 40, -198, 48, -43);

            scene.defArea("button", 0, "look|use", 152, 129, 12, -9);
            tryLook("button", "", "Knöpfe sind zum Drücken da. Oder?");
            // The first exec claims 'use button'; the second switches off to on and returns false
            // if the beam was not off, in which case the inner line sets it off. One press
            // therefore toggles the beam, and the new state shows on the next build.
            if (exec("command?use button:done") && !exec("lightbeam?off:on;msg:Es werde Licht."))
            {
                exec("lightbeam:off;msg:Aus die Maus.");
            }
        }

        /// <summary>
        /// Stair landing reached from innenhof once shortRoute is true, with paths to binocular and
        /// terrassen; its areas have no rules here, so clicks fall back to stdComments and
        /// checkFails.
        /// </summary>
        private void handleZwischenebene(AdvScene scene)
        {
            scene.addLayer("p3\\zwischenebene.png");

            scene.defArea("binocular", 0, "go", 14, 229, 55, -356);
            scene.defArea("innenhof", 0, "go", -209, -188, 325, -79);
            scene.defArea("terrassen", 0, "go", -219, 162, 101, -285);

            scene.defArea("writing", 1, "look|use with|take", -459, 72, 173, -88);
            scene.defArea("writing", 2, "look", -96, 86, 55, -41);

            scene.defArea("lamp", 0, "look", 33, 113, 18, -260);

            scene.defArea("bench", 0, "look", -81, -9, 101, -74);
            scene.defArea("plant", 0, "look|use", 17, -6, 49, -59);

            // One area offers four verbs, none of which has a rule in this handler.
            scene.defArea("street sign", 0, "look|use|take|go", 180, -209, 84, -33);
        }

        /// <summary>
        /// Terraces with the boots and the lattice on the south tower side.
        /// </summary>
        private void handleTerrassen(AdvScene scene)
        {
            scene.addLayer("p3\\terrassen.png");
            scene.addLayer("p3\\terrassen_items.png");

            // Looking at the boots moves them from door to inv, after which their overlay area is
            // not defined.
            if (exec("boots?door"))
                scene.defArea("boots", 0, "look", -344, 45, 34, -31, 1);
            exec("command?look boots:done;boots?door:inv" +
                ";msg:Oh, genau meine Größe, die nehme ich mit.");

            // Here the passage to suedturm is open while lattice is down, and the lattice area
            // shows once it has been raised.
            if (!exec("lattice?down"))
            {
                scene.defArea("lattice", 0, "look|use with", -399, 16, 91, -172, 1);
            } else {
                scene.defArea("suedturm", 0, "go", -399, 16, 91, -172);
            }

            scene.defArea("zwischenebene", 0, "go", -76, 169, 177, -194);
            scene.defArea("empore", 0, "go", 366, -118, 113, -149);
        }

        /// <summary>
        /// Gallery with look areas and a bell, and the go area back to terrassen.
        /// </summary>
        private void handleEmpore(AdvScene scene)
        {
            scene.addLayer("p3\\empore.png");

            scene.defArea("terrassen", 0, "go", -230, -79, -98, 114);

            scene.defArea("shaft", 0, "look", -344, 52, 167, -26);
            scene.defArea("window", 0, "look", -116, -8, 52, -69);

            scene.defArea("bell", 0, "look|use", -64, -33, 15, -18);
        }

        /// <summary>
        /// Only the way back to terrassen is defined.
        /// </summary>
        private void handleSuedturm(AdvScene scene)
        {
            scene.addLayer("p3\\suedturm2.png");

            scene.defArea("terrassen", 0, "go", 195, 156, 94, -150);
        }

        /// <summary>
        /// View point whose binoculars area offers use; the other two areas lead to zwischenebene
        /// and nische.
        /// </summary>
        private void handleBinocular(AdvScene scene)
        {
            scene.addLayer("p3\\binocular.png");

            scene.defArea("binoculars", 0, "use", -81, -35, 78, -121);
            scene.defArea("zwischenebene", 0, "go", 70, 18, 190, 233);
            scene.defArea("nische", 0, "go", 251, 57, 33, -92);
        }

        /// <summary>
        /// gewoelbe is a look-only area here, not a go area, so it does not change scene.
        /// </summary>
        private void handleNische(AdvScene scene)
        {
            scene.addLayer("p3\\nische.png");

            scene.defArea("binocular", 0, "go", -182, 144, 117, -265);
            scene.defArea("gewoelbe", 0, "look", 53, 42, 81, -195);
        }
    }
}
