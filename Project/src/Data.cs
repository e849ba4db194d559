/*
 * Keeps the calculator's saved state: a use counter, a review flag, zoom, splitter position, the
 * states of two switch keys, the cursor, the current input, a newest-first list of results, and
 * keyboard layouts built from one fixed catalogue of keys. The constructor builds only the
 * catalogue. Load starts from a fresh instance and then either overlays values read from isolated
 * storage or, when the file is missing, carries another identifier or version, or fails to read,
 * fills in example inputs and three default keyboards through AddDefault. Save writes the fields
 * in exactly the order Load reads them, ending with the keyboards, which are stored as
 * position/key-name pairs and resolved back against the catalogue by name. Call Save on an
 * instance from Load, since only Load (directly or through AddDefault) assigns the keyboards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Mathematics;

namespace Project
{
    public class Data
    {
        public const string CalculatorStandard = "CalculatorStandard";
        public const string CalculatorPremium = "CalculatorPremium";
        /// <summary>
        /// Name of the single file this class writes and reads in the application's isolated store.
        /// </summary>
        private const string Filename = "Data.dat";
        /// <summary>
        /// Written first by Save; Load accepts the file only when the first long it reads equals
        /// this value.
        /// </summary>
        private const long Identifier = 69430279211872069L;
        /// <summary>
        /// Written second; any difference makes Load ignore the whole file and fall back to
        /// defaults, so change it whenever the field order written by Save changes.
        /// </summary>
        private const string Version = "1.1.0";
        /// <summary>
        /// Shared by all instances and created lazily by whichever of Save or Load runs first.
        /// </summary>
        private static IsolatedStorageFile _isolatedStorageFile;

        /// <summary>
        /// A new instance starts at 1, and each successful Load stores the saved value plus one, so
        /// it counts loads of saved state.
        /// </summary>
        private int _executionCounter;
        private bool _reviewed;
        /// <summary>
        /// Kept as references into _keys so that Save and Load can persist these two keys'
        /// SwitchNumber; no other key's switch state is stored.
        /// </summary>
        private Key _shiftKey;
        private Key _angleMeasureKey;
        /// <summary>
        /// Stays null until Load assigns it, either from the file or through AddDefault.
        /// </summary>
        private KeyboardCollection _keyboards;
        /// <summary>
        /// The key catalogue in insertion order, with null entries wherever AddBreak was called.
        /// </summary>
        private KeyCollection _keys;

        /// <summary>
        /// Exposes the int counter widened to double.
        /// </summary>
        public double ExecutionCounter { get { return _executionCounter; } }
        public bool Reviewed { get { return _reviewed; } set { _reviewed = value; } }
        public double Zoom { get; set; }
        public double SplitterY { get; set; }
        public Key ShiftKey { get { return _shiftKey; } }
        public Key AngleMeasureKey { get { return _angleMeasureKey; } }
        public int CursorIndex { get; set; }
        public string InputTerm { get; set; }
        /// <summary>
        /// Newest first; AddResult caps it at ten, but Load adds however many strings the file
        /// lists and AddDefault adds exactly ten.
        /// </summary>
        public List<string> Inputs { get; private set; }
        public KeyboardCollection Keyboards { get { return _keyboards; } }
        public KeyCollection Keys { get { return _keys; } }

        /// <summary>
        /// Builds only the key catalogue and neutral defaults; KeyCollection.Add throws on a
        /// repeated name, so each name below may appear just once. The Add arguments are name,
        /// inserted input term, key label term, colour and text, and text is empty for every key
        /// here.
        /// </summary>
        public Data(double splitterY)
        {
            _executionCounter = 1;
            _reviewed = false;
            this.Zoom = 1;
            this.SplitterY = splitterY;
            this.CursorIndex = 0;
            this.InputTerm = "";
            this.Inputs = new List<string>();

            _keys = new KeyCollection();
            // With SwitchCount 3, Switch cycles this key through states 0, 1 and 2.
            _shiftKey = _keys.Add("shift", "", "", KeyColor.Blue, "");
            _shiftKey.SwitchCount = 3;
            _keys.Add("left", "", Convert.ToString('\uE0A9'), KeyColor.Blue, "");
            _keys.Add("right", "", Convert.ToString('\uE093'), KeyColor.Blue, "");
            _keys.Add("delete", "", Convert.ToString('\uE083'), KeyColor.Red, "");
            _keys.Add("clear", "", "C", KeyColor.Red, "");

            _angleMeasureKey = _keys.Add("angleMeasure", "", "", KeyColor.Blue, "");
            // Starts in state 1 of 3; Load overwrites this with the saved state.
            _angleMeasureKey.SwitchNumber = 1;
            _angleMeasureKey.SwitchCount = 3;
            _keys.Add("help", "", "?", KeyColor.Blue, "");
            _keys.Add("donation", "", "$", KeyColor.Blue, "");

            _keys.Add("review", "", Convert.ToString('★'), KeyColor.Blue, "");
            _keys.Add("outputToClipboard", "", Convert.ToString('\uE16F'), KeyColor.Blue, "");
            _keys.Add("=", "", "=", KeyColor.Blue, "");
            _keys.Add("=hex", "", "=Hex", KeyColor.Blue, "");
            _keys.Add("=oct", "", "=Oct", KeyColor.Blue, "");
            _keys.Add("=bin", "", "=Bin", KeyColor.Blue, "");
            // Inserts a null entry into the catalogue; name lookups skip nulls, so breaks never
            // collide with keys.
            _keys.AddBreak();

            // Digit and hex-digit keys insert their own text literally, with no "@" prefix, so
            // neither term is flagged as drawn.
            _keys.Add(".", ".", ".", KeyColor.DarkGray, "");
            _keys.Add("0", "0", "0", KeyColor.DarkGray, "");
            _keys.Add("00", "00", "00", KeyColor.DarkGray, "");
            _keys.Add("000", "000", "000", KeyColor.DarkGray, "");
            _keys.Add("1", "1", "1", KeyColor.DarkGray, "");
            _keys.Add("2", "2", "2", KeyColor.DarkGray, "");
            _keys.Add("3", "3", "3", KeyColor.DarkGray, "");
            _keys.Add("4", "4", "4", KeyColor.DarkGray, "");
            _keys.Add("5", "5", "5", KeyColor.DarkGray, "");
            _keys.Add("6", "6", "6", KeyColor.DarkGray, "");
            _keys.Add("7", "7", "7", KeyColor.DarkGray, "");
            _keys.Add("8", "8", "8", KeyColor.DarkGray, "");
            _keys.Add("9", "9", "9", KeyColor.DarkGray, "");
            _keys.Add("A", "A", "A", KeyColor.DarkGray, "");
            _keys.Add("B", "B", "B", KeyColor.DarkGray, "");
            _keys.Add("C", "C", "C", KeyColor.DarkGray, "");
            _keys.Add("D", "D", "D", KeyColor.DarkGray, "");
            _keys.Add("E", "E", "E", KeyColor.DarkGray, "");
            _keys.Add("F", "F", "F", KeyColor.DarkGray, "");
            _keys.AddBreak();

            _keys.Add("hex", "", "Hex", KeyColor.Gray, "");
            _keys.Add("dec", "", "Dec", KeyColor.Gray, "");
            _keys.Add("oct", "", "Oct", KeyColor.Gray, "");
            _keys.Add("bin", "", "Bin", KeyColor.Gray, "");
            _keys.AddBreak();

            // A leading "@" marks a term as drawn: the Key constructor strips it and sets the
            // matching flag, so "@{a}|" is stored as "{a}|" with IsInputTermDrawing true.
            _keys.Add("a", "@{a}|", "a", KeyColor.Gray, "");
            _keys.Add("b", "@{b}|", "b", KeyColor.Gray, "");
            _keys.Add("x", "@{x}|", "x", KeyColor.Gray, "");
            _keys.Add("y", "@{y}|", "y", KeyColor.Gray, "");
            _keys.Add("z", "@{z}|", "z", KeyColor.Gray, "");
            _keys.Add("e", "@{e}|", "e", KeyColor.Gray, "");
            _keys.Add("pi", "@{π}|", "π", KeyColor.Gray, "");
            _keys.AddBreak();

            _keys.Add("(", "(", "(", KeyColor.Gray, "");
            _keys.Add(")", ")", ")", KeyColor.Gray, "");
            _keys.Add("abs", "@{abs[|]}", "@{abs[|□]}", KeyColor.Gray, "");
            _keys.AddBreak();

            _keys.Add("+", "+", "+", KeyColor.Gray, "");
            _keys.Add("-", "-", "-", KeyColor.Gray, "");
            _keys.Add("*", "*", "×", KeyColor.Gray, "");
            // The key named ":" inserts "/" and shows "÷"; the name "/" belongs to the fraction
            // key further down, so the names differ from what is inserted.
            _keys.Add(":", "/", "÷", KeyColor.Gray, "");
            _keys.AddBreak();

            _keys.Add("/", "@{[|]/[]}", "@{[|□]/[□]}", KeyColor.Gray, "");
            _keys.Add("1/", "@{<1>/[|]}", "@{[1]/[|□]}", KeyColor.Gray, "");
            _keys.Add("^", "@°{<_>^[|]}", "@|□{<_>^[□]}", KeyColor.Gray, "");
            _keys.Add("^2", "@°{<_>^<2>}|", "@|□{<_>^<2>}", KeyColor.Gray, "");
            _keys.Add("e^", "@e{<_>^[|]}", "@e{<_>^[|□]}", KeyColor.Gray, "");
            _keys.Add("root", "@{[$°]√[|]}", "@{[|□]√[□]}", KeyColor.Gray, "");
            _keys.Add("sroot", "@{[$°]√<2>}|", "@{[|□]√[2]}", KeyColor.Gray, "");
            _keys.Add("log", "@{log[|][]}", "@{log[|□][□]}", KeyColor.Gray, "");
            // Only the input term carries "@" here, so the inserted term is flagged as drawn while
            // the label "ln" is plain text; the trig and other named function keys below follow
            // the same pattern.
            _keys.Add("ln", "@{ln[|]}", "ln", KeyColor.Gray, "");
            _keys.Add("!", "!", "!", KeyColor.Gray, "");
            _keys.Add("%", "%", "%", KeyColor.Gray, "");
            _keys.Add("*10^", "@*10{<_>^[|]}", "@*10{<_>^[|□]}", KeyColor.Gray, "");
            _keys.AddBreak();

            _keys.Add("sin", "@{sin[|]}", "sin", KeyColor.Gray, "");
            _keys.Add("cos", "@{cos[|]}", "cos", KeyColor.Gray, "");
            _keys.Add("tan", "@{tan[|]}", "tan", KeyColor.Gray, "");
            _keys.Add("cot", "@{cot[|]}", "cot", KeyColor.Gray, "");
            _keys.Add("sec", "@{sec[|]}", "sec", KeyColor.Gray, "");
            _keys.Add("csc", "@{csc[|]}", "csc", KeyColor.Gray, "");
            _keys.Add("asin", "@{asin[|]}", "asin", KeyColor.Gray, "");
            _keys.Add("acos", "@{acos[|]}", "acos", KeyColor.Gray, "");
            _keys.Add("atan", "@{atan[|]}", "atan", KeyColor.Gray, "");
            _keys.Add("acot", "@{acot[|]}", "acot", KeyColor.Gray, "");
            _keys.Add("asec", "@{asec[|]}", "asec", KeyColor.Gray, "");
            _keys.Add("acsc", "@{acsc[|]}", "acsc", KeyColor.Gray, "");
            _keys.Add("°", "°", "°", KeyColor.Gray, "");
            _keys.AddBreak();

            _keys.Add("gcd", "@{gcd[|][]}", "gcd", KeyColor.Gray, "");
            _keys.Add("lcm", "@{lcm[|][]}", "lcm", KeyColor.Gray, "");
            _keys.Add("fact", "@{fact[|]}", "fact", KeyColor.Gray, "");
            _keys.Add("bmi", "@{bmi[|][]}", "bmi", KeyColor.Gray, "");
            _keys.AddBreak();

            _keys.Add("d", "@{d[|][]}", "@{d[|□][□]}", KeyColor.Gray, "");
            _keys.Add("dx", "@{d[|]<x>}", "@{d[|□][x]}", KeyColor.Gray, "");
            _keys.Add("id", "@{id[|][][]<_>}", "@{id[|□][□][□][□]}", KeyColor.Gray, "");
            _keys.Add("idx", "@{id[|][][]<_>}{x}", "@{id[|□][□][□][x]}", KeyColor.Gray, "");
        }

        /// <summary>
        /// Ignores null, empty and whitespace-only strings. An existing equal entry is removed
        /// before the insert at the front, so a repeat moves to the top instead of appearing twice.
        /// Example: with ten entries and a new string, the insert makes eleven and RemoveAt(10)
        /// drops the oldest; with ten entries and a repeat, removal leaves nine and the insert
        /// restores ten, so nothing is trimmed.
        /// </summary>
        public void AddResult(string s)
        {
            if (!String.IsNullOrWhiteSpace(s))
            {
                if (this.Inputs.Contains(s))
                {
                    this.Inputs.Remove(s);
                }
                this.Inputs.Insert(0, s);
                if (this.Inputs.Count > 10)
                {
                    this.Inputs.RemoveAt(10);
                }
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file, so each save rewrites the whole state. The
        /// field order here must match the reads in Load one for one.
        /// </summary>
        public void Save()
        {
            if (_isolatedStorageFile == null)
            {
                _isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            }
            IsolatedStorageFileStream stream = _isolatedStorageFile.OpenFile(Filename, FileMode.Create);
            try
            {
                // Identifier and Version come first so that Load can reject a foreign or older
                // file before it reads any other field.
                XStream.Write(stream, Identifier);
                XStream.Write(stream, Version);
                XStream.Write(stream, _executionCounter);
                XStream.Write(stream, _reviewed);
                XStream.Write(stream, this.Zoom);
                XStream.Write(stream, this.SplitterY);
                XStream.Write(stream, _shiftKey.SwitchNumber);
                XStream.Write(stream, _angleMeasureKey.SwitchNumber);
                XStream.Write(stream, this.CursorIndex);
                XStream.Write(stream, this.InputTerm);
                // The count prefix tells Load how many strings to read back.
                XStream.Write(stream, this.Inputs.Count);
                for (int i = 0; i < this.Inputs.Count; i++)
                {
                    XStream.Write(stream, this.Inputs[i]);
                }
                // Throws if _keyboards is still null, which is the case for an instance made only
                // by the constructor.
                _keyboards.ToStream(stream);
            }
            finally
            {
                // Closed after a failed write too, so the file is not left locked for the next
                // Save or Load.
                stream.Close();
            }
        }

        /// <summary>
        /// Builds a fresh instance first, so that the catalogue exists before keyboards are
        /// resolved against it by name and so that splitterY stays in place whenever no saved value
        /// is read.
        /// </summary>
        public static Data Load(double splitterY)
        {
            Data data = new Data(splitterY);
            if (_isolatedStorageFile == null)
            {
                _isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            }
            if (_isolatedStorageFile.FileExists(Filename))
            {
                Stream stream = _isolatedStorageFile.OpenFile(Filename, FileMode.Open);
                try
                {
                    // The && short-circuits, so the version string is read only when the
                    // identifier matches.
                    if (XStream.ReadLong(stream) == Identifier && XStream.ReadString(stream) == Version)
                    {
                        // Adding one here is the only place the use counter grows.
                        data._executionCounter = XStream.ReadInt(stream) + 1;
                        data._reviewed = XStream.ReadBool(stream);
                        data.Zoom = XStream.ReadDouble(stream);
                        data.SplitterY = XStream.ReadDouble(stream);
                        data._shiftKey.SwitchNumber = XStream.ReadInt(stream);
                        data._angleMeasureKey.SwitchNumber = XStream.ReadInt(stream);
                        data.CursorIndex = XStream.ReadInt(stream);
                        data.InputTerm = XStream.ReadString(stream);
                        int inputs = XStream.ReadInt(stream);
                        for (int i = 0; i < inputs; i++)
                        {
                            data.Inputs.Add(XStream.ReadString(stream));
                        }
                        // Key names are looked up in this instance's catalogue; a name missing
                        // from it yields the shared "NULL" sentinel key, not an exception.
                        data._keyboards = KeyboardCollection.FromStream(stream, data.Keys);
                    }
                    else
                    {
                        // The header did not match, so every saved value is ignored; the counter
                        // stays at 1 and the defaults are used.
                        AddDefault(data);
                    }
                }
                catch
                {
                    // Fields read before the failure are dropped with the partly filled instance.
                    data = new Data(splitterY);
                    AddDefault(data);
                }
                stream.Close();
            }
            else
            {
                // No file yet, as on first run, so the defaults are used.
                AddDefault(data);
            }
            return data;
        }

        /// <summary>
        /// Fills in ten example inputs, written in the input-term syntax, and three keyboards of 40
        /// positions each (0 to 39). Keys are found by name, so a misspelled name here would
        /// silently place the "NULL" sentinel instead of throwing.
        /// </summary>
        private static void AddDefault(Data data)
        {
            // Added in list order, so the first sample sits at index 0, the position AddResult
            // treats as newest.
            data.Inputs.Add("4+3*2");
            data.Inputs.Add("3!+4");
            data.Inputs.Add("{log[1024][{[8]√[3]}]}");
            data.Inputs.Add("{[4+{sin[{[π]/[2]}]}]/[{asin[1]}]}*π");
            data.Inputs.Add("F.8#16-11.01#2-2.25");
            data.Inputs.Add("{fact[10101010101010101010]}");
            data.Inputs.Add("{d[x{<_>^[x]}*{[25]√[2]}][x]}/{d[{[x{<_>^[x]}]/[2]}][x]}");
            data.Inputs.Add("{d[{[y{<_>^[5]}x]/[{[144]√[2]}]}][y][y][y][x][y][y]}");
            data.Inputs.Add("{id[x{<_>^[3]}-13.5][0][4]<_>}x");
            data.Inputs.Add("{id[{id[y*5][{[x]√[2]}][x{<_>^[2]}]<_>}y][0][2]<_>}x-1");

            // Replaces any existing keyboards instead of appending to them.
            data._keyboards = new KeyboardCollection();

            // Positions 0 to 7 hold navigation and control keys, shared across all three layouts
            // apart from slot 6; the rest hold functions, digits and operators.
            Keyboard keyboard1 = new Keyboard();
            keyboard1[0] = data._keys["shift"];
            keyboard1[1] = data._keys["left"];
            keyboard1[2] = data._keys["right"];
            keyboard1[3] = data._keys["delete"];
            keyboard1[4] = data._keys["clear"];
            keyboard1[5] = data._keys["angleMeasure"];
            keyboard1[6] = data._keys["help"];
            keyboard1[7] = data._keys["donation"];
            keyboard1[8] = data._keys["x"];
            keyboard1[9] = data._keys["y"];
            keyboard1[10] = data._keys["d"];
            keyboard1[11] = data._keys["id"];
            keyboard1[12] = data._keys["sin"];
            keyboard1[13] = data._keys["cos"];
            keyboard1[14] = data._keys["tan"];
            keyboard1[15] = data._keys["/"];
            keyboard1[16] = data._keys["^"];
            keyboard1[17] = data._keys["root"];
            keyboard1[18] = data._keys["log"];
            keyboard1[19] = data._keys["%"];
            keyboard1[20] = data._keys["7"];
            keyboard1[21] = data._keys["8"];
            keyboard1[22] = data._keys["9"];
            keyboard1[23] = data._keys["("];
            keyboard1[24] = data._keys[")"];
            keyboard1[25] = data._keys["4"];
            keyboard1[26] = data._keys["5"];
            keyboard1[27] = data._keys["6"];
            keyboard1[28] = data._keys["*"];
            keyboard1[29] = data._keys[":"];
            keyboard1[30] = data._keys["1"];
            keyboard1[31] = data._keys["2"];
            keyboard1[32] = data._keys["3"];
            keyboard1[33] = data._keys["+"];
            keyboard1[34] = data._keys["-"];
            keyboard1[35] = data._keys["0"];
            keyboard1[36] = data._keys["."];
            keyboard1[37] = data._keys["pi"];
            keyboard1[38] = data._keys["*10^"];
            keyboard1[39] = data._keys["="];
            data._keyboards.Add(keyboard1);

            // Same control row as keyboard1 except that slot 6 holds "review" instead of "help";
            // the function slots carry the second set of functions.
            Keyboard keyboard2 = new Keyboard();
            keyboard2[0] = data._keys["shift"];
            keyboard2[1] = data._keys["left"];
            keyboard2[2] = data._keys["right"];
            keyboard2[3] = data._keys["delete"];
            keyboard2[4] = data._keys["clear"];
            keyboard2[5] = data._keys["angleMeasure"];
            keyboard2[6] = data._keys["review"];
            keyboard2[7] = data._keys["donation"];
            keyboard2[8] = data._keys["fact"];
            keyboard2[9] = data._keys["abs"];
            keyboard2[10] = data._keys["gcd"];
            keyboard2[11] = data._keys["lcm"];
            keyboard2[12] = data._keys["asin"];
            keyboard2[13] = data._keys["acos"];
            keyboard2[14] = data._keys["atan"];
            keyboard2[15] = data._keys["1/"];
            keyboard2[16] = data._keys["^2"];
            keyboard2[17] = data._keys["sroot"];
            keyboard2[18] = data._keys["ln"];
            keyboard2[19] = data._keys["e^"];
            keyboard2[20] = data._keys["7"];
            keyboard2[21] = data._keys["8"];
            keyboard2[22] = data._keys["9"];
            keyboard2[23] = data._keys["("];
            keyboard2[24] = data._keys[")"];
            keyboard2[25] = data._keys["4"];
            keyboard2[26] = data._keys["5"];
            keyboard2[27] = data._keys["6"];
            keyboard2[28] = data._keys["*"];
            keyboard2[29] = data._keys[":"];
            keyboard2[30] = data._keys["1"];
            keyboard2[31] = data._keys["2"];
            keyboard2[32] = data._keys["3"];
            keyboard2[33] = data._keys["+"];
            keyboard2[34] = data._keys["-"];
            keyboard2[35] = data._keys["0"];
            keyboard2[36] = data._keys["."];
            keyboard2[37] = data._keys["pi"];
            keyboard2[38] = data._keys["e"];
            keyboard2[39] = data._keys["="];
            data._keyboards.Add(keyboard2);

            // A layout for number bases, with hex digits A to F, the base keys, and the "=hex",
            // "=oct" and "=bin" result keys beside "=".
            Keyboard keyboard3 = new Keyboard();
            keyboard3[0] = data._keys["shift"];
            keyboard3[1] = data._keys["left"];
            keyboard3[2] = data._keys["right"];
            keyboard3[3] = data._keys["delete"];
            keyboard3[4] = data._keys["clear"];
            keyboard3[5] = data._keys["angleMeasure"];
            keyboard3[6] = data._keys["review"];
            keyboard3[7] = data._keys["donation"];
            keyboard3[8] = data._keys["hex"];
            keyboard3[9] = data._keys["oct"];
            keyboard3[10] = data._keys["D"];
            keyboard3[11] = data._keys["E"];
            keyboard3[12] = data._keys["F"];
            keyboard3[13] = data._keys["bin"];
            keyboard3[14] = data._keys["dec"];
            keyboard3[15] = data._keys["A"];
            keyboard3[16] = data._keys["B"];
            keyboard3[17] = data._keys["C"];
            keyboard3[18] = data._keys["("];
            keyboard3[19] = data._keys[")"];
            keyboard3[20] = data._keys["7"];
            keyboard3[21] = data._keys["8"];
            keyboard3[22] = data._keys["9"];
            keyboard3[23] = data._keys["*"];
            keyboard3[24] = data._keys[":"];
            keyboard3[25] = data._keys["4"];
            keyboard3[26] = data._keys["5"];
            keyboard3[27] = data._keys["6"];
            keyboard3[28] = data._keys["+"];
            keyboard3[29] = data._keys["-"];
            keyboard3[30] = data._keys["1"];
            keyboard3[31] = data._keys["2"];
            keyboard3[32] = data._keys["3"];
            keyboard3[33] = data._keys["=hex"];
            keyboard3[34] = data._keys["=oct"];
            keyboard3[35] = data._keys["0"];
            keyboard3[36] = data._keys["."];
            keyboard3[37] = data._keys["pi"];
            keyboard3[38] = data._keys["=bin"];
            keyboard3[39] = data._keys["="];
            data._keyboards.Add(keyboard3);
        }

        /// <summary>
        /// An ordered list of keyboards; the index of a keyboard is its place in the saved file.
        /// </summary>
        public class KeyboardCollection
        {
            private List<Keyboard> _list;            

            public Keyboard this[int index] { get { return _list[index]; } }

            public int Count { get { return _list.Count; } }

            public KeyboardCollection()
            {
                _list = new List<Keyboard>();
            }

            public void Add(Keyboard keyboard)
            {
                _list.Add(keyboard);
            }

            /// <summary>
            /// Writes the count and then each keyboard in list order, the shape FromStream expects.
            /// </summary>
            public void ToStream(Stream stream)
            {
                XStream.Write(stream, _list.Count);
                for (int i = 0; i < _list.Count; i++)
                {
                    _list[i].ToStream(stream);
                }
            }

            /// <summary>
            /// Reads the count and then that many keyboards, resolving their key names against the
            /// given catalogue.
            /// </summary>
            public static KeyboardCollection FromStream(Stream stream, KeyCollection keys)
            {
                KeyboardCollection returnValue = new KeyboardCollection();
                int count = XStream.ReadInt(stream);
                for (int i = 0; i < count; i++)
                {
                    returnValue._list.Add(Keyboard.FromStream(stream, keys));
                }
                return returnValue;
            }
        }

        /// <summary>
        /// A sparse map from position to key, so positions never assigned simply have no entry.
        /// </summary>
        public class Keyboard
        {
            private Dictionary<int, Key> _keys;

            /// <summary>
            /// The getter returns null for an unassigned position instead of throwing; the setter
            /// adds or overwrites.
            /// </summary>
            public Key this[int position]
            {
                get
                {
                    Key key;
                    if (_keys.TryGetValue(position, out key))
                    {
                        return key;
                    }
                    return null;
                }
                set
                {
                    _keys[position] = value;
                }
            }

            public Keyboard()
            {
                _keys = new Dictionary<int, Key>();
            }

            /// <summary>
            /// Writes the entry count, then one (position, key name) pair per entry; since each
            /// position is stored explicitly, the dictionary's enumeration order does not matter.
            /// </summary>
            public void ToStream(Stream stream)
            {
                XStream.Write(stream, _keys.Count);
                foreach (KeyValuePair<int, Key> key in _keys)
                {
                    XStream.Write(stream, key.Key);
                    XStream.Write(stream, key.Value.Name);
                }
            }

            /// <summary>
            /// C# evaluates arguments left to right, so the position is read before the name,
            /// matching ToStream. A repeated position makes Dictionary.Add throw, and in Load that
            /// ends in the catch branch with defaults.
            /// </summary>
            public static Keyboard FromStream(Stream stream, KeyCollection keys)
            {
                Keyboard returnValue = new Keyboard();
                int count = XStream.ReadInt(stream);
                for (int i = 0; i < count; i++)
                {
                    returnValue._keys.Add(XStream.ReadInt(stream), keys[XStream.ReadString(stream)]);
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Keys in insertion order with null break markers. A name lookup scans the list linearly
        /// and returns a shared sentinel key, not null, when nothing matches.
        /// </summary>
        public class KeyCollection
        {
            private Key _nullKey;
            private List<Key> _list;

            /// <summary>
            /// May return null when the index falls on a break.
            /// </summary>
            public Key this[int index] { get { return _list[index]; } }

            public Key this[string name]
            {
                get
                {
                    foreach (Key key in _list)
                    {
                        if (key != null && key.Name == name)
                        {
                            return key;
                        }
                    }
                    return _nullKey;
                }
            }

            public int Count { get { return _list.Count; } }

            public KeyCollection()
            {
                // The sentinel is not stored in _list, so it is returned only as the "not found"
                // result of a name lookup.
                _nullKey = new Key("NULL", "", "", KeyColor.DarkGray, "");
                _list = new List<Key>();
            }

            public void AddBreak() { _list.Add(null); }

            /// <summary>
            /// A name is new exactly when the lookup returns the sentinel reference; any other
            /// result throws. The new key is returned so that callers can keep a reference, as the
            /// constructor does for shift and angleMeasure.
            /// </summary>
            public Key Add(string name, string inputTerm, string keyTerm, KeyColor color, string text)
            {
                if (this[name] != _nullKey)
                {
                    throw new UnexpectedCalculatorException("Key already exists.");
                }
                Key key = new Key(name, inputTerm, keyTerm, color, text);
                _list.Add(key);
                return key;
            }
        }

        /// <summary>
        /// One key: its name, what it inserts, what it displays, its colour, and a cyclic switch
        /// state.
        /// </summary>
        public class Key
        {
            public delegate void SwitchNumberEventHandeler(Key key);

            /// <summary>
            /// Raised after every change through the SwitchNumber setter and after each Switch
            /// call.
            /// </summary>
            public event SwitchNumberEventHandeler SwitchNumberChanged;

            private string _name;
            private string _inputTerm;
            private string _keyTerm;
            private bool _isInputTermDrawing;
            private bool _isKeyTermDrawing;
            private KeyColor _color;
            private string _text;
            private int _switchNumber;
            private int _switchCount;

            public string Name { get { return _name; } }
            public string InputTerm { get { return _inputTerm; } }
            public string KeyTerm { get { return _keyTerm; } }
            public bool IsInputTermDrawing { get { return _isInputTermDrawing; } }
            public bool IsKeyTermDrawing { get { return _isKeyTermDrawing; } }
            public KeyColor Color { get { return _color; } }
            public string Text { get { return _text; } }

            /// <summary>
            /// Raises SwitchNumberChanged on every assignment, even when the value is unchanged,
            /// and checks no range against SwitchCount.
            /// </summary>
            public int SwitchNumber 
            { 
                get { return _switchNumber; } 
                set 
                { 
                    _switchNumber = value;
                    if (SwitchNumberChanged != null)
                    {
                        SwitchNumberChanged(this);
                    }
                }
            }
            /// <summary>
            /// Defaults to 1, which keeps Switch at state 0.
            /// </summary>
            public int SwitchCount { get { return _switchCount; } set { _switchCount = value; } }

            /// <summary>
            /// Strips a leading "@" from each term independently and records it in the matching
            /// drawing flag; terms without it are kept as given.
            /// </summary>
            public Key(string name, string inputTerm, string keyTerm, KeyColor color, string text)
            {
                _name = name;
                _inputTerm = inputTerm;
                _keyTerm = keyTerm;
                if (_inputTerm.StartsWith("@"))
                {
                    _inputTerm = _inputTerm.Substring(1);
                    _isInputTermDrawing = true;
                }
                if (_keyTerm.StartsWith("@"))
                {
                    _keyTerm = _keyTerm.Substring(1);
                    _isKeyTermDrawing = true;
                }
                _color = color;
                _text = text;
                _switchNumber = 0;
                _switchCount = 1;
            }

            /// <summary>
            /// Advances with wraparound: with SwitchCount 3 the states go 0, 1, 2, 0. An
            /// out-of-range state also wraps, for example 5 with count 3 becomes (5+1)%3 = 0.
            /// </summary>
            public void Switch()
            {
                _switchNumber = (_switchNumber + 1) % _switchCount;
                if (SwitchNumberChanged != null)
                {
                    SwitchNumberChanged(this);
                }
            }
        }

        public enum KeyColor
        {
            DarkGray, Gray, Blue, Red
        }
    }
}
