using System;
using System.Collections.Generic;
using System.IO;
using ExprParser;
using Xunit;

namespace StmParser.Tests
{
    public class ExprParserTests
    {
        static readonly HashSet<string> Nums = new HashSet<string> { "x", "y", "n" };
        static readonly HashSet<string> Strs = new HashSet<string> { "s", "k", "t" };

        static Dictionary<string, double> NumVars() => new Dictionary<string, double> { { "x", 2 }, { "y", 3 }, { "n", -2 }, { "u", 5 }, { "v", 1 } };
        static Dictionary<string, string> StrVars() => new Dictionary<string, string> { { "s", "hello" }, { "k", "enter" }, { "t", "7" } };

        static OptExprWrapper Parse(string text) => OptExprWrapper.FromExpr(Expr.FromString(text), null);

        static OptExprWrapper Final(string text) => Parse(text).FinalOptimize(Nums, Strs, new HashSet<string>());

        static object Calc(OptExprWrapper w) => w.Calc(NumVars(), StrVars());

        static OptExprWrapper SaveLoad(OptExprWrapper w)
        {
            var ms = new MemoryStream();
            w.Save(new BinaryWriter(ms));
            ms.Position = 0;
            return OptExprWrapper.Load(new BinaryReader(ms));
        }

        [Fact]
        public void ParsesPrecedenceParenthesesSignsFunctionsAndCuts()
        {
            Assert.Equal("(2+(3*(4^2)/)-)", Expr.FromString("2+3*4^2").ToString());
            Assert.Equal("((1+x-)*y/z)", Expr.FromString("(1+x)*y/z").ToString());
            Assert.Equal("(-(a^2^b))", Expr.FromString("-a^2^b").ToString());
            Assert.Equal("(a-b-c)", Expr.FromString("a-b-c").ToString());
            Assert.Equal("cutstr(\"(a,\",(x-1),(2+1-))", Expr.FromString("cutstr(\"(a,\",x-1,(2+1))").ToString());
            Assert.Equal("s[(1)..2]", Expr.FromString("s[(1)..2]").ToString());
            Assert.Equal("2.5", Expr.FromString("+2.5").ToString());
        }

        [Fact]
        public void OptimizeFoldsConstantsAndWorksOutTypes()
        {
            Assert.Equal("50", Parse("2+3*4^2").Optimize(Nums, Strs).ToString());
            Assert.Equal("\"ababab\"", Parse("\"ab\"*3").Optimize(Nums, Strs).ToString());
            Assert.Equal("(((x+%Num)*(y+%Num))-1)", Final("x*y-2+1").ToString());
            Assert.Equal("((s+%Str)+Str((x+%Num)))", Final("s+x").ToString());
            Assert.Equal("((s+%Str)*(x+%Num))", Final("s*x").ToString());
            Assert.IsType<OptNExprWrapper>(Final("x*y-2+1"));
            Assert.IsType<OptSExprWrapper>(Final("s*x"));
            Assert.False(Parse("length(s)").GetMain().IsSame(Parse("num(s)").GetMain()));
            // unknown names become null in the final form
            Assert.Equal("\"a\"", Final("q+\"a\"").ToString());
        }

        [Fact]
        public void OptimizeThenFinalOptimizeKeepsWorking()
        {
            var w = Parse("\"n=\"+x+\"!\"").Optimize(Nums, Strs);
            Assert.Equal("n=2!", Calc(w));
            Assert.Equal("n=2!", Calc(w.FinalOptimize(Nums, Strs, new HashSet<string>())));
            Assert.Equal(8.0, Calc(Parse("x^y").Optimize(Nums, Strs)));
        }

        [Fact]
        public void EvaluatesArithmeticStringsAndFunctions()
        {
            Assert.Equal(2 * 3 + 4 - 3 / 2.0, Calc(Final("x*y+x^2-y/x")));
            Assert.Equal("hellohello2", Calc(Final("s*x+x")));
            Assert.Equal(5 + 2.5 + 65 + 13 + 81 + 2, Calc(Final("length(s)+num(\"2.5\")+keycode(\"a\")+keycode(k)+keycode(\"й\")+deflynum(x)")));
            Assert.Equal("2ellh", Calc(Final("str(x)+s[1..3]+cutstr(s,0,0)")));
            // unset variables are 0, "" or null
            Assert.Equal(1.0, Calc(Parse("q+1").Optimize(Nums, Strs)));
            Assert.Equal("hello", Calc(Parse("s+q").Optimize(Nums, Strs)));
        }

        [Fact]
        public void ObjectTypedProductsRepeatStrings()
        {
            var w = Parse("q*r").Optimize(new HashSet<string>(), new HashSet<string>());
            Assert.Equal("abab", w.Calc(new Dictionary<string, double> { { "r", 2 } }, new Dictionary<string, string> { { "q", "ab" } }));
            Assert.Equal(6.0, w.Calc(new Dictionary<string, double> { { "q", 3 }, { "r", 2 } }, new Dictionary<string, string>()));
            Assert.Throws<CannotMltALotStringsException>(() => w.Calc(new Dictionary<string, double>(), new Dictionary<string, string> { { "q", "a" }, { "r", "b" } }));
        }

        [Fact]
        public void EvaluatingAgainUsesNewValues()
        {
            var w = (OptNExprWrapper)Final("x*y/2+x^y");
            var nv = NumVars();
            Assert.Equal(11.0, w.CalcN(nv, StrVars()));
            nv["x"] = 4;
            Assert.Equal(70.0, w.CalcN(nv, StrVars()));
            var sw = (OptSExprWrapper)Final("s*x");
            Assert.Equal("hellohellohellohello", sw.CalcS(nv, StrVars()));
        }

        [Theory]
        [InlineData("length(s)*x^2/y-num(t)+keycode(k)-n", false)]
        [InlineData("s*x+str(y)+cutstr(s,0,1)+\"!\"", false)]
        [InlineData("u*2+v-null+deflynum(u)", true)]
        public void SaveAndLoadKeepValueAndText(string text, bool untyped)
        {
            var w = untyped ? Parse(text).Optimize(Nums, Strs) : Final(text);
            var l = SaveLoad(w);
            Assert.Equal(w.ToString(), l.ToString());
            Assert.Equal(Calc(w), Calc(l));
        }

        [Fact]
        public void ReplaceVarPutsAnExpressionInPlaceOfAVariable()
        {
            var src = Parse("z+1");
            var w = Final("x*2+y").ReplaceVar("x", src.GetMain().UnFixVarExprs(src.n_vars_names, src.s_vars_names, src.o_vars_names) as OptExprBase);
            Assert.False(w.DoesUseVar("x"));
            Assert.Equal(24.0, w.Calc(new Dictionary<string, double> { { "y", 2 }, { "z", 10 } }, new Dictionary<string, string>()));
        }

        [Theory]
        [InlineData("", typeof(EmptyExprException))]
        [InlineData("1+", typeof(EmptyExprException))]
        [InlineData("(1+2", typeof(ReadingOutOfRangeException))]
        [InlineData("#a", typeof(InvalidCharException))]
        [InlineData("2x", typeof(CanNotParseException))]
        [InlineData("f(1)x", typeof(CanNotParseException))]
        [InlineData("foo(1)", typeof(UnknownFunctionNameException))]
        [InlineData("length(1,2)", typeof(InvalidFuncParamCountException))]
        [InlineData("length(1)", typeof(InvalidFuncParamTypesException))]
        [InlineData("num(s)", typeof(InvalidFuncParamTypesException))]
        [InlineData("s-1", typeof(CannotSubStringExprException))]
        [InlineData("x/s", typeof(CannotDivStringExprException))]
        [InlineData("\"a\"*s", typeof(CannotMltALotStringsException))]
        [InlineData("\"a\"^2", typeof(CannotPowStringException))]
        [InlineData("\"ab\"*(0-2)", typeof(CanNotMltNegStringException))]
        [InlineData("s*n", typeof(CanNotMltNegStringException))]
        [InlineData("s[0..10]", typeof(CutOutOfRangeException))]
        [InlineData("deflynum(s)", typeof(ExpectedNumValueException))]
        public void BadInputRaisesTheProjectsExceptions(string text, Type expected)
        {
            var e = Record.Exception(() => Calc(Final(text)));
            Assert.Equal(expected, e?.GetType());
        }

        [Fact]
        public void LoadRejectsUnknownTypesAndKeepsFallbacks()
        {
            Assert.Throws<InvalidExprTException>(() => OptExprBase.Load(new BinaryReader(new MemoryStream(new byte[] { 7, 1 })), null, null, null));
            Assert.Throws<InvalidFuncTException>(() => OptExprBase.Load(new BinaryReader(new MemoryStream(new byte[] { 5, 9 })), null, null, null));
            var l = SaveLoad(Parse("deflynum(q)").Optimize(Nums, Strs));
            Assert.Throws<ExpectedNumValueException>(() => l.Calc(new Dictionary<string, double>(), new Dictionary<string, string> { { "q", "a" } }));
        }
    }
}
