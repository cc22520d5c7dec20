namespace OTK3._apps {
    /// <summary>
    /// GM level 1 sound set
    /// From http://www.midi.org/techspecs/gm1sound.php
    /// </summary>
    internal enum GMInstrument {
        // Pianos
        Piano = 0,

        // Chromatic Percussion
        ChromaticPercussion = 8,

        // Organ
        Organ = 16,

        // Guitar
        Guitar = 24,

        // Bass
        Bass = 32,

        // Strings
        Strings = 40,

        // Ensemble
        Ensemble = 48,

        // Brass
        Brass = 56,

        // Reed
        Reed = 64,

        // Pipe
        Pipe = 72,

        // Synth Lead
        SynthLead = 80,

        // Synth Pad
        SynthPad = 88,

        // Synth Effects
        SynthEffects = 96,

        // Ethnic
        Ethnic = 104,

        // Percussive
        Percussive = 112,

        // Sound Effects
        SoundEffects = 120,
    }
}
