using System.Collections.Generic;
using Xunit;

namespace StmParser.Tests
{
    /// <summary>The keyboard and mouse operations without SupprIO, through stubs/User32 (state shared: one class, distinct keys).</summary>
    public class User32Tests
    {
        static List<string> Run(string text)
        {
            var sc = new Script(ScriptTests.Write(text), new ExecParams());
            var res = new List<string>();
            sc.Output = res.Add;
            sc.Execute();
            return res;
        }

        [Fact]
        public void KeyDownAndUp()
        {
            Assert.Equal(new[] { "1 0" }, Run("KeyD 65\nGetKey 65 a\nk=65\nKeyU k\nGetKey k b\nOutput a+\" \"+b\n"));
        }

        [Fact]
        public void KeyPressFlipsTrigger()
        {
            Assert.Equal(new[] { "1 00" }, Run("GetKeyTrigger 66 t0\nKeyP 66\nGetKeyTrigger 66 t1\nk=66\nKeyP k\nGetKey k d\nGetKeyTrigger k t2\nOutput (t1-t0)*(t1-t0)+\" \"+(t2-t0)*(t2-t0)+d\n"));
        }

        [Fact]
        public void KeyWithDownFlag()
        {
            Assert.Equal(new[] { "1 0" }, Run("d=1\nKey 67 d\nGetKey 67 a\nKey 67 0\nGetKey 67 b\nOutput a+\" \"+b\n"));
        }

        [Fact]
        public void MouseButtons()
        {
            var text = "MouseD 1\nGetKey 1 a\nb=1\nMouseU b\nGetKey 1 c\nGetKeyTrigger 2 t0\nMouseP 2\nGetKey 2 d\nGetKeyTrigger 2 t1\nMouse 4 1\nMouse 6 1\nGetKey 4 e\nGetKey 6 f\nMouse 6 0\nGetKey 6 g\n"
                + "Output a+\" \"+c+\" \"+d+(t1-t0)*(t1-t0)+\" \"+e+f+g\n";
            Assert.Equal(new[] { "1 0 01 110" }, Run(text));
        }

        [Fact]
        public void MousePosition()
        {
            Assert.Equal(new[] { "120,45", "7,8" }, Run("MousePos 120 45\nGetMousePos x y\nOutput x+\",\"+y\nMousePos x-113 y/5-1\nGetMousePos x y\nOutput x+\",\"+y\n"));
        }

        [Fact]
        public void InvalidCodesRaiseBeforeSending()
        {
            // button 3 would be sent as an X button with no number, which the stand-in keeps as code 4
            var before = Run("GetKeyTrigger 4 a\nOutput a\n");
            Assert.Throws<InvalidMouseKeyCodeException>(() => Run("MousePos 3 0\nGetMousePos b y\nMouseP b\n"));
            Assert.Throws<InvalidKeyCodeException>(() => Run("MousePos 255 0\nGetMousePos k y\nKeyD k\n"));
            Assert.Equal(before, Run("GetKeyTrigger 4 a\nOutput a\n"));
        }
    }
}
