namespace OTK3.sound
{
    /// <summary>
    /// Status values of MIDI channel messages with a zero low nibble, so a channel number can be
    /// added. Wait is not a MIDI status.
    /// </summary>
    enum Command {
        Wait    = 0x00 ,
        NoteOff = 0x80 , // Stop Playing a Note
        NoteOn  = 0x90 , // Start Playing a Note
        After   = 0xA0 , // Apply Pressure To A Note
        Cont    = 0xB0 , // Change A Controller Value
        Instrument  = 0xC0 , // Channel Instrument
        Press   = 0xD0 , // Set Pressure For All Notes On A Channel
        Pitch   = 0xE0 , // Set Pitch Wheel Position
    }

    class MidiCommand
    {

        public Command cmd;
        public byte p1;
        public byte p2;
        public MidiCommand (Command cmd,byte p1, byte p2)
        {
            this.cmd = cmd; 
            this.p1 = p1; 
            this.p2 = p2;
        }
    }
}
