namespace OTK3.layout {
    /// <summary>
    /// carries prototype of a hotspot
    /// </summary>
    internal struct Proto {
        public Hotspot parent;
        public string name;     // name
        /// <summary>
        /// uname is unique, while name can repeat.
        /// </summary>
        public string uname;    // unique name
        public string id;       // id
        /// <summary>
        /// readable id[01] (for us only, does not map to an index)
        /// </summary>
        public int id2;         
        public string type;
        public int fix, flex, dp;
        public int pix;
    }
}
