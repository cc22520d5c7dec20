/*
 * A grid item describing a star system, with a generated name and seeded physical traits. Names
 * come from a static table of token substitutions built on first construction. goatSoupString
 * expands tokens recursively with a noise-advanced seed, and getName caches the result.
 * createDetails derives size, temperature, brightness and colour from the inherited seed for type
 * 0, and a cellSize-scaled size with a fixed blue colour for type 1.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OTK3.basic;
using OTK3.math;
using OTK3.mesh;
using System;
using System.Collections.Generic;

namespace OTK3._apps.elite
{
    class datSystem : GridItem
    {
        public int type; 
        public Vector4 col;
        public float size;
        public float mag;
        public float temp;
        public float viewWidth;

        /// <summary>
        /// Shared by all instances. Each key is a token, and its array lists the alternatives one
        /// occurrence can expand to.
        /// </summary>
        static Dictionary<string, string[]> names;
        string name = "";

        /// <summary>
        /// The tables are built only when still null, so every instance after the first reuses
        /// them.
        /// </summary>
        public datSystem()
        {
            if (names == null)
                initTables();
        }

        public static void initTables()
        {
            Console.WriteLine("init names");

            names = new Dictionary<string, string[]>();
            // Root rule for names. Repeated entries weight the choice, so $Y is picked far more
            // often than the other patterns.
            names["$0"] = "$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$Y,$A,$A,$A,$A,$A,$B,$C,$C,$C,$D,$E,$E,$F".Split(',');

            names[("$A")] = "$2$6$2,$2$2$6,$6$2$2,$1,$1-$2$2,$1-$4,$1 $5,$1 $4-$3$3$3$3".Split(',');
            names[("$B")] = "$7$7$7,$7$2$2,$2$7$2,$2$7$2$7".Split(',');
            names[("$C")] = "$8-$8$8,$8$8 $5,$1$8$1".Split(',');
            names[("$D")] = "$9$9$9".Split(',');
            names[("$E")] = "$M$M$M-$3$3,$M$M$M,$M-$M$M,$M$M-$2$3".Split(',');
            names[("$F")] = "$N$N$N,$N$N-$N$6,$N-$N$N".Split(',');

            names[("$X")] = "M,Q,XQ,S,T,V,Z,P,C,D".Split(',');
            names[("$Y")] = "$X-$3$3$3$3$3,$X-$3$3$3$4,$X-$3$3/$4$3,$X-$3$3/$4$3".Split(',');

            names[("$1")] = "$2$2,$2$2$2,$6$2$2,$6$2,$2$6".Split(',');
            names[("$2")] = "LE,XE,GE,ZA,CE,BI,SO,US,ES,AR,MA,IN,DI,RE,ER,AT,EN,BE,RA,LA,VE,TI,ED,OR,CU,AN,TE,IS,RI,ON".Split(',');
            names[("$3")] = "1,2,3,4,5,6,7,8,9".Split(',');
            names[("$4")] = "A,B,C,D,E,F,G,H,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z".Split(',');
            names[("$5")] = "$3$3$3,$3$3$3$3,$4$3$3,$3$3$3$4".Split(',');

            names[("$6")] = "SOL,LAV,DIS,RES,URE,NAP,PLO,JIP,SAT,EAR,VAN,MER,DEL,AND,JUP,KOL,VER,DAN,RAV,QUO,KES,TAV,NEV,REM,PER,AGO,GOO,DEM,ZAT".Split(',');
            names[("$7")] = "KOEL,POETT,VOEN,ROEF,DOL,ROM,FLOE,POS,PEN,PER,PUF,KLOES,KOER,FJOED,KJOED,MJOEF,TOL,POR,FIR,MIS,KLUS,FRUM,TOELF,OMPF,POTTEN,KOETTEN,OERTZ,ONSEN".Split(',');
            names[("$8")] = "SIN,HAI,PIN,LIN,LING,PING,MIN,TAI,PEI,PAN,CHIN,KIO,SHI,SU,FU,MAN,CHU".Split(',');
            names[("$9")] = "BORSCH,ROS,KOS,MOS,SCHTSCH,RAS,PUT,JE,TSCHE,NAT,SCHA,KJE".Split(',');
            names[("$M")] = "EFRA,TON,NOF,ETA,OSI,RIS,RIS,SE,SOS,TRIS,RAM,ES,IS,TUT,ATON,ANCH,ENC,AM,RA,MUN,FRA,CHEPH,SAPH,MIS,SIS".Split(',');
            names[("$N")] = "SNAKE,PRIME,MEGA,TRON,HYPRA,LION,GATE,SEPTI,EYE,LUNA,MIND,SCORP,TIG,TRI,POLAR,LESS,COM,CON,FED,HYDE,SYS".Split(',');
        }

        public string getName()
        {
            // name stays empty until the first call, after which the same string is returned
            // without reseeding.
            if (name == "")
                name = goatSoupString("$0", seed);
            return name;
        }

        public void createDetails(int type, float viewWidth)
        {
            this.type = type;
            this.viewWidth = viewWidth;

            // Worked example with both noise values at 0.5: size = 0.25 * 0.3 + 0.03 = 0.105, temp
            // = 6000, dev = -0.2, mag = 3, col = (3.2, 3, 2.8, 1). Hotter stars shift toward blue
            // and cooler ones toward red.
            if (type == 0) //normal stars
            {
                size = (float)Math.Pow(Noise.fNoise2D(seed, 201), 2) * 0.3f + 0.03f;
                temp = Noise.fNoise2D(seed, 202) * 8000 + 2000; //2000-10000 kelvin
                var dev = (temp - 7000) / 5000;
                mag = temp / 3000 + 1;
                col = new Vector4(mag - dev, mag, mag + dev, 1);
            }

            if (type == 1) //star
            {
                size = (float)Math.Pow(Noise.fNoise2D(seed, 201), 2) * cellSize + 0.1f;
                col = new Vector4(0, 0, 1, 1);
            }
        }

        /// <summary>
        /// For each token, splits the text on it and keeps the first fragment. Each later fragment
        /// gets a replacement chosen by advancing sd with uNoise1D and taking it modulo the
        /// alternative count. The replacement plus that fragment is then expanded recursively, so
        /// nested tokens resolve fully. Expansion ends when a string contains no tokens.
        /// </summary>
        string goatSoupString(string txt, uint sd)
        {
            var str = txt;

            foreach (var kv in names)
            {
                var key = kv.Key;
                var fragments = str.Split(new string[] { key }, StringSplitOptions.None);

                str = fragments[0];
                var count = (uint)names[key].Length;

                for (int i = 1; i < fragments.Length; i++)
                {
                    sd = Noise.uNoise1D(sd);
                    var c = sd % count;
                    // Post-increment passes the current seed to the recursion and then advances it
                    // for the next fragment, so sibling occurrences draw different values.
                    str += goatSoupString(names[key][c] + fragments[i], sd++);
                }
            }

            return str;
        }

        
    }
}
