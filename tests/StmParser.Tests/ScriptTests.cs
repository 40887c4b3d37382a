using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace StmParser.Tests
{
    public class ScriptTests
    {
        /// <summary>Writes main.stm (and other files) to a new temp folder, runs it from start and returns its Output lines.</summary>
        static List<string> Run(string main, string start = "", Action<Script> setup = null, params string[] others)
        {
            var path = Write(main, others);
            var sc = new Script(path + start, new ExecParams { SupprIO = true });
            var res = new List<string>();
            sc.Output = res.Add;
            setup?.Invoke(sc);
            sc.Execute();
            return res;
        }

        /// <summary>others holds pairs: relative file name, text.</summary>
        internal static string Write(string main, params string[] others)
        {
            var dir = Directory.CreateTempSubdirectory("stm").FullName;
            for (int i = 0; i < others.Length; i += 2)
            {
                var p = Path.Combine(dir, others[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                File.WriteAllText(p, others[i + 1]);
            }
            var path = Path.Combine(dir, "main.stm");
            File.WriteAllText(path, main);
            return path;
        }

        [Fact]
        public void RunsMainBlockAndOutputsInOrder()
        {
            Assert.Equal(new[] { "a", "6", "x=2" }, Run("x=2\nOutput \"a\"\nOutput x*3\nOutput \"x=\"+x\n"));
        }

        [Fact]
        public void FallsThroughJumpsConstantAndComputed()
        {
            var text = "Output 1\n#a\nOutput 2\nJump \"#c\"\n#b\nOutput \"never\"\n#c\nl=\"#\"+\"d\"\nJump l\nOutput \"skipped\"\n#d\nOutput 3\n";
            Assert.Equal(new[] { "1", "2", "3" }, Run(text));
        }

        [Fact]
        public void JumpIfComparesNumbersAndStrings()
        {
            var text = "x=2\ns=\"b\"\nJumpIf x = 2 \"#n1\" \"#bad\"\n#n1\nJumpIf x < 10 \"#n2\" \"#bad\"\n#n2\nJumpIf x > 10 \"#bad\" \"#s1\"\n"
                + "#s1\nJumpIf s = \"b\" \"#s2\" \"#bad\"\n#s2\nJumpIf s < \"a\" \"#bad\" \"#s3\"\n#s3\nJumpIf s > \"a\" \"#ok\" \"#bad\"\n#bad\nOutput \"bad\"\nReturn\n#ok\nOutput \"ok\"\n";
            Assert.Equal(new[] { "ok" }, Run(text));
        }

        [Fact]
        public void CountingLoop()
        {
            var text = "i=0\n#loop\ni=i+1\nOutput i\nJumpIf i < 3 \"#loop\" \"#end\"\n#end\nOutput \"end \"+i\n";
            Assert.Equal(new[] { "1", "2", "3", "end 3" }, Run(text));
        }

        [Fact]
        public void CallAndCallIfReturnNested()
        {
            var text = "v=7\nCall \"#f\"\nOutput \"back \"+z\nCallIf v > 5 \"#g\" \"#f\"\nCall \"#empty\"\nOutput \"end\"\nReturn\n"
                + "#f\nOutput \"f \"+v\nz=v+1\nReturn\n#g\nOutput \"g\"\nCall \"#f\"\nOutput \"g back\"\nReturn\n#empty\nReturn\n";
            Assert.Equal(new[] { "f 7", "back 8", "g", "f 7", "g back", "end" }, Run(text));
        }

        [Fact]
        public void StartsAtLabelAndStartPos()
        {
            Assert.Equal(new[] { "b" }, Run("Output \"a\"\n#b\nOutput \"b\"\n", "#b"));
            var sp = "Output \"main\"\n#s\n!StartPos\nOutput \"s\"\nCall \"#t\"\nReturn\n#t\nOutput \"t\"\n";
            Assert.Equal(new[] { "s", "t" }, Run(sp, "#s"));
            Assert.Throws<CanOnlyStartFromStartPosException>(() => Run(sp, "#t"));
            Assert.Throws<EntryPointNotFoundException>(() => Run("Output 1\n", "#nope"));
        }

        [Fact]
        public void RecursionPastTheLimit()
        {
            Assert.Throws<RecursionTooBig>(() => Run("Call \"#r\"\n#r\nCall \"#r\"\n"));
        }

        [Fact]
        public void SleepRandomSuspHaltAndStop()
        {
            var susp = 0;
            var stoped = 0;
            var sw = Stopwatch.StartNew();
            var res = Run("Sleep 50\nRandom r\nOutput r\nSusp\nHalt\nOutput \"not here\"\n", "", sc => { sc.susp_called = () => susp++; sc.stoped = () => stoped++; });
            Assert.True(sw.ElapsedMilliseconds >= 50);
            var r = double.Parse(res[0], System.Globalization.CultureInfo.InvariantCulture);
            Assert.True(r >= 0 && r < 1);
            Assert.Equal("%halted", res[1]);
            Assert.Equal(2, res.Count);
            Assert.Equal(1, susp);
            Assert.Equal(1, stoped);
        }

        [Fact]
        public void EmulatedKeyboardAndMouseWithConstants()
        {
            var text = "KeyD 65\nGetKey 65 a\nGetKeyTrigger 65 t\nOutput a+\" \"+t\nKeyU 65\nGetKey 65 a\nOutput a\nKeyP 66\nGetKey 66 a\nGetKeyTrigger 66 t\nOutput a+\" \"+t\n"
                + "Key 67 1\nGetKey 67 a\nOutput a\nKey 67 0\nGetKey 67 a\nOutput a\nMouseD 1\nGetKey 1 a\nOutput a\nMouseU 1\nGetKey 1 a\nOutput a\n"
                + "MouseP 2\nGetKey 2 a\nGetKeyTrigger 2 t\nOutput a+\" \"+t\nMouse 4 1\nGetKey 4 a\nOutput a\nMousePos 10 20\nGetMousePos x y\nOutput x+\",\"+y\n";
            Assert.Equal(new[] { "1 1", "0", "0 1", "1", "0", "1", "0", "0 1", "1", "10,20" }, Run(text));
        }

        [Fact]
        public void EmulatedKeyboardAndMouseWithComputedArguments()
        {
            var text = "k=60+5\nd=1\nKey k d\nKeyD k+1\nGetKey k a\nGetKey k+1 b\nOutput a+\" \"+b\nd=0\nKey k d\nKeyU k+1\nKeyP k+2\nGetKey k a\nGetKey k+1 b\nGetKeyTrigger k+2 t\nOutput a+\" \"+b+\" \"+t\n"
                + "m=1\nMouseD m\nMouse m+1 1\nGetKey m a\nGetKey m+1 b\nOutput a+\" \"+b\nMouseU m\nMouseP m+3\nGetKey m a\nGetKeyTrigger m+3 t\nOutput a+\" \"+t\nx=5\nMousePos x*2 x+1\nGetMousePos px py\nOutput px+\",\"+py\n";
            Assert.Equal(new[] { "1 1", "0 0 1", "1 1", "0 1", "10,6" }, Run(text));
        }

        [Fact]
        public void InvalidKeyAndMouseCodes()
        {
            Assert.Throws<InvalidMouseKeyCodeException>(() => Run("MouseD 3\n"));
            Assert.Throws<InvalidMouseKeyCodeException>(() => Run("b=3\nMouseP b\n"));
            Assert.Throws<InvalidKeyCodeException>(() => Run("k=255\nGetKey k v\n"));
            Assert.Throws<InvalidSleepLengthException>(() => Run("n=0-1\nSleep n\n"));
        }

        [Fact]
        public void SeveralFiles()
        {
            var main = "!FRef=\"sub/other.stm\"\nCall \"sub/other.stm#hello\"\nCall \"sub/other.stm\"\nOutput \"done\"\n";
            Assert.Equal(new[] { "hello", "other main", "done" }, Run(main, "", null, "sub/other.stm", "Output \"other main\"\nReturn\n#hello\nOutput \"hello\"\n"));
            Assert.Throws<RefFileNotFound>(() => Run("!FRef=\"missing.stm\"\nOutput 1\n"));
            Assert.Throws<LabelNotFoundException>(() => Run("Call \"main.stm#nope\"\n"));
        }

        [Theory]
        [InlineData("Foo 1\n", typeof(UndefinedOperNameException))]
        [InlineData("!Bar=1\n", typeof(UndefinedDirectiveNameException))]
        [InlineData("Sleep\n", typeof(InsufficientOperParamCount))]
        [InlineData("JumpIf 1 ! 2 \"#a\" \"#a\"\n#a\n", typeof(InvalidCompNameException))]
        [InlineData("CallIf 1 <= 2 \"#a\" \"#a\"\n#a\n", typeof(InvalidCompNameException))]
        [InlineData("#a\nOutput 1\n#a\n", typeof(DuplicateLabelNameException))]
        [InlineData("#a\nOutput 1\n!StartPos\n", typeof(InvalidUseStartPosException))]
        public void LoadTimeErrors(string text, Type exception)
        {
            Assert.Throws(exception, () => new Script(Write(text), new ExecParams { SupprIO = true }));
        }

        [Fact]
        public void OptimizingKeepsWhatTheScriptDoes()
        {
            // a value written by an operation, a changed dependency, a self-reference, a value read after a jump
            Assert.Equal(new[] { "0" }, Run("x=1\nGetKey 65 x\nOutput x\n"));
            Assert.Equal(new[] { "0" }, Run("GetKey 65 y\nx=y\nKeyD 65\nGetKey 65 y\nOutput x\n"));
            Assert.Equal(new[] { "2", "2" }, Run("x=1\nx=x+1\nOutput x\nOutput x\n"));
            Assert.Equal(new[] { "3" }, Run("x=3\nJump \"#b\"\n#a\nOutput 0\n#b\nOutput x\n"));
            // a value with no use after it in its block, a self-update assigned again, two values first used by the same statement; the precompiled form prints the same
            void Both(string text, params double[] expected)
            {
                var sc = new Script(Write(text), new ExecParams { SupprIO = true });
                foreach (var s in new[] { sc, PrecompileTests.SaveAndLoad(sc) })
                    Assert.Equal(expected, PrecompileTests.Run(s).Select(v => Math.Round(double.Parse(v, CultureInfo.InvariantCulture), 9)));
            }
            Both("i=0\n#l\ni=i+1\nJumpIf i < 3 \"#l\" \"#e\"\n#e\nOutput i\n", 3);
            Both("n=3\nf=1\n#l\nf=f*n\nn=n-1\nJumpIf n > 0 \"#l\" \"#e\"\n#e\nOutput f\n", 6);
            Both("x=1\nCallIf x = 1 \"#a\" \"#b\"\nOutput x\nReturn\n#a\nx=x+10\nReturn\n#b\nReturn\n", 11);
            Both("i=i+1\ni=i*2\n#b\nOutput i\n", 2);
            Both("i=i+1\nOutput i\ni=7\nJump \"#b\"\n#x\nOutput 99\n#b\nOutput i\n", 1, 7);
            Both("Random a\nx=a+1\ny=a+2\nOutput y-x\nOutput (x+y)-(a+a)\n", 1, 3);
        }

        [Fact]
        public void StmBaseConversions()
        {
            Assert.Equal(12, StmBase.ObjToNumV(null, "12"));
            Assert.Equal(1.5, StmBase.ObjToNumV(null, "1.5"));
            Assert.Throws<CannotBeConvertedException>(() => StmBase.ObjToNumV(null, "1a"));
            Assert.Throws<CannotBeConvertedException>(() => StmBase.ObjToNumV(null, "1.2.3"));
            Assert.Throws<CannotBeConvertedException>(() => StmBase.ObjToNumV(null, "12[3]"));
            Assert.Throws<CannotBeConvertedException>(() => StmBase.ObjToNumV(null, ""));
            Assert.Equal(7, StmBase.ObjToInt(null, 7.0));
            Assert.Equal("2", StmBase.NumToNumS(null, 2.0));
            Assert.Equal("2.5", StmBase.NumToNumS(null, 2.5));
            Assert.Equal("3", StmBase.NumVToNumS(null, 3));
            Assert.Equal("4", StmBase.NumVToNumS(null, "4"));
            Assert.Throws<CannotBeConvertedException>(() => StmBase.NumVToNumS(null, new object()));
        }

        [Fact]
        public void StmBaseCollections()
        {
            var c = StmBase.ObjToCollection(null, " [1, [2,3], a]");
            Assert.Equal(3, c.Length);
            Assert.Equal("1", c[0]);
            Assert.Equal(new object[] { "2", "3" }, (object[])c[1]);
            Assert.Empty(StmBase.ObjToCollection(null, "[]"));
            Assert.Throws<CannotBeConvertedException>(() => StmBase.ObjToCollection(null, "1,2"));
            Assert.Equal(new object[] { "1" }, StmBase.NormalizeCollectionLength(null, c, 1));
            Assert.Equal(new object[] { "1", c[1], "a", null }, StmBase.NormalizeCollectionLength(null, c, 4));
        }

        [Fact]
        public void StmBaseFiles()
        {
            var path = Write("Output 1\n", "data.txt", "text");
            var sc = new Script(path, new ExecParams());
            var read = new List<string>();
            sc.ScriptRead = (f, t) => read.Add(f + ":" + t);
            var data = Path.Combine(Path.GetDirectoryName(path), "data.txt");
            Assert.Equal(Tuple.Create(true, data), StmBase.GetFullFileName(sc, "data.txt", false));
            Assert.Equal(Tuple.Create(true, "/abs.txt"), StmBase.GetFullFileName(sc, "/abs.txt", false));
            Assert.False(StmBase.GetFullFileName(sc, "none.txt", true).Item1);
            // not found near the script: looked for beside the program
            Assert.Equal(Tuple.Create(true, Path.Combine(AppContext.BaseDirectory, "StmParser.Tests.dll")), StmBase.GetFullFileName(sc, "StmParser.Tests.dll", false));
            Assert.False(StmBase.GetFullFileName(null, "data.txt", false).Item1);
            Assert.Equal("text", StmBase.ReadFile(sc, "data.txt"));
            Assert.Equal(new[] { "data.txt:text" }, read);
            Assert.Equal("text", StmBase.ReadFile(null, data));
            Assert.Throws<ScriptFileCannotBeReadException>(() => StmBase.ReadFile(sc, "none.txt"));
            Assert.Throws<IOException>(() => StmBase.ReadFile(null, "/none/none.txt"));
        }

        [Fact]
        public void CombineMergesAdjacentLinesOfOneFile()
        {
            var a = new SimpleFileContextArea("f", 1, 3, null, 0, null, "a");
            var b = new SimpleFileContextArea("f", 4, 6, null, 0, null, "b");
            var other = new SimpleFileContextArea("g", 4, 6, null);
            var far = new SimpleFileContextArea("f", 9, 9, null);
            var m = Assert.IsType<SimpleFileContextArea>(ComplexFileContextArea.Combine(a, b));
            Assert.Equal((1, 6, "a+b"), (m.StartLine, m.EndLine, m.debug_name));
            var inside = Assert.IsType<SimpleFileContextArea>(ComplexFileContextArea.Combine(new SimpleFileContextArea("f", 1, 10, null), new SimpleFileContextArea("f", 4, 5, null)));
            Assert.Equal((1, 10), (inside.StartLine, inside.EndLine));
            var c = Assert.IsType<ComplexFileContextArea>(ComplexFileContextArea.Combine("x", a, other, far, b));
            Assert.Equal(3, c.SubAreas.Count);
            Assert.Equal("x", c.debug_name);
        }
    }
}
