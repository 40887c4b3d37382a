using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace StmParser.Tests
{
    /// <summary>Script.Save, the precompiled form read back by new Script, and the listing Script.ToString.</summary>
    public class PrecompileTests
    {
        internal static List<string> Run(Script sc, List<string> res = null)
        {
            res ??= new List<string>();
            sc.Output = res.Add;
            sc.susp_called = () => res.Add("susp");
            sc.Execute();
            return res;
        }

        /// <summary>Saves the script as main.stm in a new folder (the sources stay behind) and loads it from there.</summary>
        internal static Script SaveAndLoad(Script sc, string start = "")
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("pre").FullName, "main.stm");
            using (var fs = File.Create(path))
                sc.Save(fs);
            Assert.StartsWith("!PreComp=", File.ReadAllText(path));
            return new Script(path + start, new ExecParams { SupprIO = true });
        }

        [Fact]
        public void SavedScriptRunsAsTheSource()
        {
            // runtime values (GetMousePos) keep the plain forms; constants give the Const forms
            var text = "!StartPos\nMousePos 65 1\nGetMousePos k d\nKey k d\nKeyD k+1\nKeyU k+1\nKeyP k+2\nKeyD 70\nKeyU 70\nKeyP 71\nKey 72 1\n"
                + "GetKey k a\nGetKey 70 b\nGetKeyTrigger k+2 t\nGetKeyTrigger 71 t2\nOutput a+\" \"+b+\" \"+t+\" \"+t2\n"
                + "Mouse d 1\nMouseD d+1\nMouseU d+1\nMouseP d+3\nMouseD 6\nMouseU 6\nMouseP 5\nGetKey d a\nGetKeyTrigger d+3 t\nGetKeyTrigger 5 t2\nOutput a+\" \"+t+\" \"+t2\n"
                + "MousePos k*2 d+1\nGetMousePos x y\nOutput x+\",\"+y\nSleep d\nSleep 1\nRandom r\nOutput k\n"
                + "CallIf k = 65 \"#c\" \"#bad\"\nCallIf k < 60 \"#bad\" \"#c\"\nCallIf \"b\" > \"a\" \"#c\" \"#bad\"\nl=\"#c\"+d\nCall l\nOutput \"after\"\n"
                + "JumpIf k > 60 \"#j\" \"#bad\"\n#bad\nOutput \"bad\"\nHalt\n#c\nOutput \"c\"\nReturn\n#c1\nOutput \"c1\"\nReturn\n"
                + "#j\nJumpIf \"a\" = \"a\" \"#j2\" \"#bad\"\n#j2\nJumpIf \"a\" < \"b\" \"#j3\" \"#bad\"\n#j3\nSusp\nj=\"#j\"+(k-61)\nJump j\n#j4\nOutput \"end\"\nHalt\n";
            var sc = new Script(ScriptTests.Write(text), new ExecParams { SupprIO = true });
            var expected = new[] { "1 0 1 1", "1 1 1", "130,2", "65", "c", "c", "c", "c1", "after", "susp", "end", "%halted" };
            Assert.Equal(expected, Run(sc));
            var pre = SaveAndLoad(sc);
            Assert.Equal(sc.ToString(), pre.ToString());
            Assert.Equal(expected, Run(pre));
            Assert.Throws<CanOnlyStartFromStartPosException>(() => pre.Execute(pre.read_start_lbl_name + "#j4"));
        }

        [Fact]
        public void Listing()
        {
            var text = "x=2\nOutput \"x=\"+x\nCall \"#f\"\nOutput y\nJumpIf y = 3 \"#e\" \"#f\"\n#f\ny=x+1\nReturn\n#e\nReturn\n#g\nCall \"#e\"\nOutput 1\n#h\nOutput 2\n";
            var sc = new Script(ScriptTests.Write(text), new ExecParams { SupprIO = true });
            var expected = " (file main.stm)\n#\nx=2 //Const\nOutput \"x=2\" //Const\nCall \"main.stm#f\" //Const\nOutput Str(y)\nJumpIf y equ 3 \"main.stm#e\" \"main.stm#f\"\n\n"
                + "#f\ny=(x+1)\nReturn //Const\n#e\n\nReturn //Const\n#g\nCall \"main.stm#e\" //Const\nOutput \"1\" //Const\nJump \"main.stm#h\" //Const\n#h\nOutput \"2\" //Const\nReturn //Const\n";
            Assert.Equal(expected, sc.ToString());
            // a value that only the condition of JumpIf or CallIf reads is put into it
            foreach (var op in new[] { "JumpIf", "CallIf" })
                Assert.DoesNotContain(op, new Script(ScriptTests.Write($"x=5\n{op} x = 5 \"#a\" \"#b\"\n#a\nReturn\n#b\nReturn\n"), new ExecParams { SupprIO = true }).ToString());
        }

        [Fact]
        public void TwoFilesSavedAndLoaded()
        {
            var main = "Output \"not a start\"\n#s\n!FRef=\"sub/other.stm\"\nCall \"sub/other.stm#hello\"\nJump \"#tail\"\n#mid\nOutput \"mid\"\nReturn\n"
                + "#tail\nCall \"sub/other.stm#back\"\nOutput \"done\"\n";
            var other = "#hello\nOutput \"hello\"\nReturn\n#back\nOutput \"back\"\nCall \"../main.stm#mid\"\nOutput \"other again\"\n";
            var sc = new Script(ScriptTests.Write(main, "sub/other.stm", other) + "#s", new ExecParams { SupprIO = true });
            var expected = new[] { "hello", "back", "mid", "other again", "done" };
            Assert.Equal(expected, Run(sc));
            var pre = SaveAndLoad(sc, "#s");
            Assert.Equal(sc.ToString(), pre.ToString());
            Assert.Equal(expected, Run(pre));
        }

        [Theory]
        [InlineData(new byte[] { 9 }, -1, typeof(InvalidStmTException))]
        [InlineData(new byte[] { 1, 9, 1 }, -1, typeof(InvalidOperTException))]
        [InlineData(new byte[] { 2, 9, 9 }, -1, typeof(InvalidDrctTException))]
        [InlineData(new byte[] { 1, 1, 2, 9 }, -1, typeof(InvalidInpTException))]
        [InlineData(new byte[] { 1, 4, 1, 9 }, -1, typeof(InvalidBlRefTException))]
        [InlineData(new byte[] { 1, 4, 1, 1, 5, 0, 0, 0 }, -1, typeof(InvalidStmBlIdException))]
        [InlineData(new byte[] { 1, 4, 0x83, 7, 0, 0, 0 }, -1, typeof(InvalidStmBlIdException))]
        [InlineData(new byte[0], 3, typeof(InvalidStmBlIdException))]
        public void InvalidPrecompiledFile(byte[] stm, int next, Type exception)
        {
            var path = ScriptTests.Write("");
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(Encoding.ASCII.GetBytes("!PreComp="));
                bw.Write("main.stm"); bw.Write(1); bw.Write(1); bw.Write("main.stm"); bw.Write(1);
                bw.Write(""); bw.Write(false); bw.Write(stm.Length == 0 ? 0 : 1); bw.Write(stm); bw.Write(next);
            }
            Assert.Throws(exception, () => new Script(path, new ExecParams { SupprIO = true }));
        }
    }
}
