/*
 * Parses one MIDI track chunk held in a byte array whose events start after the 8-byte chunk
 * header. ParseEvents walks delta-time/event pairs, keeps an absolute tick, and follows running
 * status. It writes its findings into the shared ChunkParser context: per-channel note counts, a
 * list of notes, tempo and time-signature entries, per-note-number counts, the initial BPM, a
 * label, and enabled channels set by data-set system-exclusive messages. Parsing stops at an
 * end-of-track event, when a needed byte is missing, or once the position passes the chunk end.
 */
namespace MidiParsing
{
    /// <summary>
    /// Holds one track's bytes and the context that all readers of the same file write into.
    /// </summary>
    internal class MidiTrackReader
    {
        /// <summary>
        /// Set from the first type-3 text meta event only; later ones are ignored.
        /// </summary>
        public string TrackName;
        public int TrackIndex;
        public int ChunkLength;
        public byte[] Data;
        public string Label;
        public ChunkParsing.ChunkParser Context;
        public MidiTrackReader(ChunkParsing.ChunkParser context, int trackIndex, byte[] data)
        {
            this.TrackName = "";
            this.TrackIndex = trackIndex;
            this.ChunkLength = 0;
            this.Data = data;
            this.Context = context;
            this.Label = "";
            // Bytes 4–7 hold the big-endian body length, which excludes the 8 header bytes, so the
            // loop ends at ChunkLength + 8.
            this.ChunkLength = ChunkParsing.ChunkParser.ReadBigEndianInt(this.Data, 4, 4);
        }

        public void ParseEvents()
        {
            // Events start after the 4-byte chunk type and 4-byte length.
            int position = 8;
            uint tick = 0U;
            int runningStatus = 0;
            int eventLength;
            do
            {
                int sysExLengthBytes;
                // The delta takes 1–4 bytes; deltaLength is how many were read, and the delta adds
                // to the running absolute tick.
                this.ReadVariableLength(position, out int deltaLength, out uint delta);
                tick += delta;
                if (!this.HasBytes(position + deltaLength, 1))
                {
                    break;
                }
                int status = this.Data[position + deltaLength];
                eventLength = 3;
                // A data byte where a status byte should be means running status, so the previous
                // status is reused. position is stepped back one so the offsets below still land
                // on the data bytes. For example, a one-byte delta at 100 followed by 60 at 101
                // gives position 99, note number at 101, and a next position of 99 + 1 + 3 = 103.
                // If no status has been seen yet, status becomes 0, no branch matches, and the
                // default 3-byte step is taken.
                if (status < 128)
                {
                    status = runningStatus;
                    position--;
                }
                // 128–143 are Note Off and 144–159 are Note On. Both carry a note number and a
                // velocity.
                if (status >= 128 && status <= 159)
                {
                    if (!this.HasBytes(position + deltaLength + 1, 2))
                    {
                        break;
                    }
                    int noteNumber = this.Data[position + deltaLength + 1];
                    int velocity = this.Data[position + deltaLength + 2];
                    // Only a Note On with nonzero velocity becomes a note. Note Off (128–143) and
                    // Note On with velocity 0 are consumed but ignored. channel is 0–15 and
                    // indexes ChannelNoteCounts and the grid rows.
                    if (144<=status && status<=159 && velocity > 0 && noteNumber < 128)
                    {
                        int channel = status-144;
                        this.Context.ChannelNoteCounts[channel]++;
                        this.Context.Notes.Add(new PositionedNotes.PositionedNote(tick, noteNumber, velocity, channel));
                        // The note is always added. It is also counted in NoteCounts by note
                        // number only when that channel's grid row has its bool cell set.
                        if ((bool)this.Context.GridView.Rows[channel].Cells[ResourceStrings.Lookup.DecryptString(-1234296239 >> 4 ^ -77138391)].Value)
                        {
                            this.Context.NoteCounts[noteNumber]++;
                        }
                    }
                    eventLength = 3;
                }
                else if (status >= 160 && status <= 239)
                {
                    if (!this.HasBytes(position + deltaLength + 1, 2))
                    {
                        break;
                    }
                    int data1 = this.Data[position + deltaLength + 1];
                    int data2 = this.Data[position + deltaLength + 2];
                    eventLength = 3;
                    if (status >= 192 && status <= 223)
                    {
                        eventLength = 2;
                    }
                }
                else if (status == 240 || status == 247)
                {
                    this.ReadVariableLength(position + deltaLength + 1, out sysExLengthBytes, out uint sysExLength);
                    int sysExStart = position + deltaLength + 1 + sysExLengthBytes;
                    eventLength = 1 + sysExLengthBytes + (int)sysExLength;
                    if (!this.HasBytes(position + deltaLength, eventLength))
                    {
                        break;
                    }
                    this.ApplyRhythmPartSysEx(sysExStart, deltaLength);
                    ChunkParsing.ChunkParser.FormatBytes(this.Data, position + deltaLength, eventLength);
                }
                else if (status == 255)
                {
                    // Meta events are 255, a type byte, a length and a body. eventLength 0 in any
                    // case below ends the loop.
                    if (!this.HasBytes(position + deltaLength + 1, 1))
                    {
                        break;
                    }
                    int metaType = this.Data[position + deltaLength + 1];
                    uint metaLength = 0U;
                    switch (metaType)
                    {
                        // Types 1–7 are text events with a variable-length size. A body that runs
                        // past the data stops parsing.
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                            {
                                int startIndex = position + deltaLength + 2;
                                this.ReadVariableLength(startIndex, out int metaLengthBytes, out metaLength);
                                if (!this.HasBytes(position + deltaLength + 2 + metaLengthBytes, (int)metaLength))
                                {
                                    eventLength = 0;
                                    break;
                                }
                                string text = ChunkParsing.ChunkParser.ReadText(this.Data, position + deltaLength + 2 + metaLengthBytes, (int)metaLength);
                                if (metaType == 3 && this.TrackName == "")
                                {
                                    this.TrackName = text;
                                }
                                eventLength = 2 + metaLengthBytes + (int)metaLength;
                                break;
                            }
                        // These types are taken as fixed 4-byte events: 255, type, length 1, and
                        // one data byte.
                        case 32:
                        case 33:
                            eventLength = 4;
                            break;
                        // End of track: eventLength 0 stops the loop.
                        case 47:
                            eventLength = 0;
                            break;
                        // The tempo body is three big-endian bytes of microseconds per quarter
                        // note at offset +3. BPM is 60,000,000 divided by that value, rounded to 2
                        // places; for example, 500000 gives 120. The whole event is 6 bytes.
                        case 81:
                            {
                                if (!this.HasBytes(position + deltaLength + 3, 3))
                                {
                                    eventLength = 0;
                                    break;
                                }
                                float bpm = (float)System.Math.Round(60.0 * System.Math.Pow(10.0, 6.0) / ChunkParsing.ChunkParser.ReadBigEndianInt(this.Data, position + deltaLength + 3, 3), 2);
                                // Only a tempo at tick 0 sets InitialBpm. Every tempo, including
                                // that one, is also added as a BpmNote.
                                if (tick == 0U)
                                {
                                    this.Context.InitialBpm = bpm;
                                }

                                eventLength = 6;
                                this.Context.Notes.Add(new BpmNotes.BpmNote(tick, bpm));
                                // Index 128 lies past the 0–127 note numbers and counts tempo and
                                // time-signature entries together.
                                this.Context.NoteCounts[128]++;
                                break;
                            }
                        // Time signature: the numerator is at +3 and the denominator at +4 is a
                        // power of two, so 2 becomes 4. Both are stored with the tick. The four
                        // body bytes are formatted into the context Label, and the event is 7
                        // bytes long.
                        case 88:
                            {
                                if (!this.HasBytes(position + deltaLength + 3, 4))
                                {
                                    eventLength = 0;
                                    break;
                                }
                                int numerator = this.Data[(position + deltaLength + 3)];
                                int denominator = this.Data[(position + deltaLength + 4)];
                                denominator = (int)System.Math.Pow(2.0, denominator);
                                int clocksPerClick = this.Data[position + deltaLength + 5];
                                int thirtySecondsPerQuarter = this.Data[position + deltaLength + 6];

                                this.Context.Label = ChunkParsing.ChunkParser.FormatBytes(Data, position + deltaLength + 3, 4);
                                eventLength = 7;
                                this.Context.Notes.Add(new PlaceholderNotes.PlaceholderNote(tick, numerator, denominator));
                                this.Context.NoteCounts[128]++;
                                break;
                            }
                        // Key signature: taken as 255, type, length 2, and two data bytes.
                        case 89:
                            eventLength = 5;
                            break;
                        default:
                            if (!this.HasBytes(position + deltaLength + 2, 1))
                            {
                                eventLength = 0;
                                break;
                            }
                            // The length is a variable-length value, as for the text events, so
                            // a body of 128 bytes or more is stepped over whole.
                            this.ReadVariableLength(position + deltaLength + 2, out int bodyLengthBytes, out metaLength);
                            eventLength = 2 + bodyLengthBytes + (int)metaLength;
                            break;
                    }
                }
                // Every event, including meta and system-exclusive events, becomes the running
                // status for the next data byte.
                runningStatus = status;
                // Advances past the delta and the event, or only past the delta when eventLength
                // is 0.
                position += deltaLength + eventLength;
            }
            while (eventLength != 0 && position < this.ChunkLength + 8);
        }

        /// <summary>
        /// Reads a MIDI variable-length number of up to 4 bytes, each giving 7 bits, with the high
        /// bit meaning another byte follows. For example, 129 then 72 gives (1 &lt;&lt; 7) + 72 =
        /// 200 with retLen 2. Reading stops at the data end, so a start outside Data yields retLen
        /// 0 and value 0.
        /// </summary>
        private void ReadVariableLength(int startIndex, out int retLen, out uint varlen)
        {
            retLen = 0;
            varlen = 0U;
            for (int i = 0; i < 4; i++)
            {
                if (startIndex + i < 0 || startIndex + i >= this.Data.Length)
                {
                    break;
                }
                retLen++;
                uint current = this.Data[startIndex + i];
                varlen <<= 7;
                varlen += (current & 127U);
                if (current < 128U)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// This holds when count bytes starting at index all lie in Data. It compares against
        /// Length - count so no sum can overflow; for example, length 10, index 8 and count 2 gives
        /// 8 &lt;= 8, which is true.
        /// </summary>
        private bool HasBytes(int index, int count)
        {
            return index >= 0 && count >= 0 && index <= this.Data.Length - count;
        }

        /// <summary>
        /// Inspects a system-exclusive body starting at pos. Byte 0 must be 65, byte 2 must be 66,
        /// and byte 3 must be 18, while byte 1 is not tested. Two addresses are recognised, and in
        /// both the channel index is the low nibble of byte 5.
        /// </summary>
        private void ApplyRhythmPartSysEx(int pos, int iBeforeEventLen)
        {
            if (!this.HasBytes(pos, 8))
            {
                return;
            }
            if (this.Data[pos] == 65 && this.Data[pos + 2] == 66 && this.Data[pos + 3] == 18)
            {
                // With address 64, 16–31, 21, the value at byte 7 marks the channel: 1 or 2
                // enables it, 0 disables it, and any other value leaves it unchanged.
                if (this.Data[pos + 4] == 64 && (this.Data[pos + 5] & 240) == 16 && this.Data[pos + 6] == 21)
                {
                    if (this.Data[pos + 7] == 1 || this.Data[pos + 7] == 2)
                    {
                        int channel = this.Data[pos + 5] & 15;
                        this.Context.EnabledChannels[channel] = true;
                    }
                    else if (this.Data[pos + 7] == 0)
                    {
                        int channel = this.Data[pos + 5] & 15;
                        this.Context.EnabledChannels[channel] = false;
                    }
                }
                // With address 64, 16–31, 2, byte 7 names a target channel. The target is enabled
                // only when it is below 16 and the source channel is already enabled, so message
                // order within the track matters.
                if (this.Data[pos + 4] == 64 && (this.Data[pos + 5] & 240) == 16 && this.Data[pos + 6] == 2)
                {
                    int sourceChannel = this.Data[pos + 5] & 15;
                    int targetChannel = this.Data[pos + 7];
                    if (targetChannel < 16 && this.Context.EnabledChannels[sourceChannel])
                    {
                        this.Context.EnabledChannels[targetChannel] = true;
                    }
                }
            }
        }
    }
}
