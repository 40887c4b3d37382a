/*
 * Defines nodes of an optimized expression tree: a wrapper whose result is an object, the built-in
 * functions Length, Num, KeyCode, DeflyNum, Str and CutStr, and small holders for source text,
 * match positions, expression coordinates and variable-name scopes. Each function's array-taking
 * constructor stores the arguments in par, sets name and then runs CheckParams. GetTps reports the
 * expected argument types, Calc reads par[i].GetRes() and writes res, and Save writes two tag
 * bytes before the base data. The Optimize overrides optimize the argument first, rebuild the node
 * only if it changed, then drop the call or fold it into a literal. KeyCode relies on two tables
 * filled once from resources.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace ExprParser
{
    /// <summary>
    /// Wraps one expression tree whose result is returned as a plain object instead of a typed
    /// number or string.
    /// </summary>
    public sealed class OptOExprWrapper :OptExprWrapper
    {
        public OptExprBase Main;
        public void Initialize()
        {
        }
        /// <summary>
        /// The parameter is typed OptOExprBase, but it is stored in the wider OptExprBase field, so
        /// SetMain can later replace it with any expression kind.
        /// </summary>
        public OptOExprWrapper(OptOExprBase Main)
        {
            Initialize();
            this.Main = Main;
        }
        protected internal OptOExprWrapper()
        {
            Initialize();
        }
        public override OptExprBase GetMain()
        {
            return Main;
        }
        public override void SetMain(OptExprBase Main)
        {
            this.Main = Main;
        }
        /// <summary>
        /// StartCalc receives the numeric and string variable tables before Main.GetRes() is read.
        /// The order matters, because GetRes returns whatever the preceding calculation produced.
        /// </summary>
        public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            StartCalc(n_vars, s_vars);
            return Main.GetRes();
        }
        static OptOExprWrapper()
        {
        }
    }
}
namespace ExprParser_implementation______
{
    
    using ExprParser;
    
    /// <summary>
    /// Holds the text that a MatchContext refers to through Source.
    /// </summary>
    public class SourceString
    {
        public string str;
        public void EnsureText()
        {
            if (System.String.IsNullOrEmpty(str))
                str = "";
        }
        /// <summary>
        /// EnsureText runs before the argument is stored, so the value passed in replaces its
        /// result, including a null argument.
        /// </summary>
        public SourceString(System.String _str) { EnsureText(); str = _str; }
        protected internal SourceString()
        {
            EnsureText();
        }
        static SourceString()
        {
        }
    }
    
    /// <summary>
    /// Pairs a source text with a current position; both fields must be assigned by the caller,
    /// since the constructor sets neither.
    /// </summary>
    public class MatchContext
    {
        public SourceString Source;
        public Int32 Position;
        public void Reset()
        {
        }
        public MatchContext()
        {
            Reset();
        }
        static MatchContext()
        {
        }
    }
    
    /// <summary>
    /// Compares characters of its own text with characters of State.Source.str, at positions offset
    /// from State.Position.
    /// </summary>
    public class CharMatcher
    {
        public MatchContext State;
        public string text;
        public void EnsureInput()
        {
            if (System.String.IsNullOrEmpty(text)) text = "";
        }
        public CharMatcher()
        {
            EnsureInput();
        }
        /// <summary>
        /// Compares text[Position + offset - 2] with Source.str[offset - 1]. For example, with
        /// Position 3 and offset 1 it compares text[2] with str[0]. State must be set first, and
        /// out-of-range indexes throw from the string indexer.
        /// </summary>
        public Boolean MatchCharAt(int offset)
        {
            return (text[State.Position+offset-1-1]==State.Source.str[offset-1]);
        }
        static CharMatcher()
        {
        }
    }
    
    /// <summary>
    /// Marks one operand inside an expression string: the operator before it and its inclusive
    /// Start and End character indexes.
    /// </summary>
    public struct ExprCoord
    {
        public ArithOp Op;
        public Int32 Start;
        public Int32 End;
        public void ResetFields()
        {
        }
        public void Validate()
        {
        }
        /// <summary>
        /// Compares Op, Start and End in turn, returning false at the first field that differs;
        /// these are ordinary static methods that callers invoke by name.
        /// </summary>
        public static Boolean op_Equality(ExprCoord a, ExprCoord b)
        {
            if ((a.Op!=b.Op)) return false;
            if ((a.Start!=b.Start)) return false;
            if ((a.End!=b.End)) return false;
            return true;
        }
        /// <summary>
        /// Exact negation of op_Equality: true as soon as any of the three fields differs.
        /// </summary>
        public static Boolean op_Inequality(ExprCoord a, ExprCoord b)
        {
            if ((a.Op!=b.Op)) return true;
            if ((a.Start!=b.Start)) return true;
            if ((a.End!=b.End)) return true;
            return false;
        }
        static ExprCoord()
        {
        }
    }
    
    /// <summary>
    /// Holds the full expression text from which operands are cut out by coordinate.
    /// </summary>
    public class OperandSource
    {
        public string text;
        public void EnsureText()
        {
            if (System.String.IsNullOrEmpty(text)) text = "";
        }
        public OperandSource(System.String _text) { EnsureText(); text = _text; }
        /// <summary>
        /// Returns the coordinate's operator together with the expression that GetSimpleExpr builds
        /// from the text span the coordinate describes.
        /// </summary>
        public System.Tuple<ArithOp, Expr> GetOperand(ExprCoord coord)
        {
            return System.Tuple.Create<ArithOp, Expr>(coord.Op, ExprParser_implementation______.GetSimpleExpr(text, coord));
        }
        protected internal OperandSource()
        {
            EnsureText();
        }
        static OperandSource()
        {
        }
    }
    
    /// <summary>
    /// Shared mutable index that CoordBuilder advances while splitting an expression.
    /// </summary>
    public class IndexCounter
    {
        public Int32 Index;
        public void ResetIndex()
        {
        }
        public IndexCounter(System.Int32 _index) { ResetIndex(); Index = _index; }
        protected internal IndexCounter()
        {
            ResetIndex();
        }
        static IndexCounter()
        {
        }
    }
    
    /// <summary>
    /// Accumulates ExprCoord segments. Counter and Coords must be assigned before AdvanceTo,
    /// because the constructor creates neither of them.
    /// </summary>
    public class CoordBuilder
    {
        public IndexCounter Counter;
        public List<ExprCoord> Coords;
        public ExprCoord curr;
        public void ResetCurrent() { curr.ResetFields(); }
        public CoordBuilder()
        {
            ResetCurrent();
        }
        /// <summary>
        /// Closes the current segment just before the operator at Counter.Index and stores it, then
        /// starts the next segment after that operator. For example, with Index 5 the stored
        /// segment gets End 4, Index becomes 6, and the new segment starts at 6 with nextOp.
        /// </summary>
        public void AdvanceTo(ArithOp nextOp)
        {
            curr.End = Counter.Index-1;
            // curr is a struct, so Add stores a copy; the later changes to curr do not alter the
            // stored segment.
            Coords.Add(curr);
            Counter.Index+=1;
            curr.Start = Counter.Index;
            curr.Op = nextOp;
        }
        static CoordBuilder()
        {
        }
    }
    
}
namespace ExprParser_implementation______
{
    
    using ExprParser;
    
    /// <summary>
    /// Length(s) returns the character count of a string argument as a number.
    /// </summary>
    public sealed class OptFunc_Length : OptNFuncExpr
    {
        public void Initialize()
        {
        }
        /// <summary>
        /// Builds the node from saved binary data through the base constructor, which receives the
        /// function name.
        /// </summary>
        public OptFunc_Length(BinaryReader br, double[] nvn, string[] svn, object[] ovn)
            :
            base(br, "Length", nvn, svn, ovn)
        {
            Initialize();
        }
        public override void CheckParams()
        {

            // Checking is left entirely to the base class, presumably against the types that
            // GetTps returns.
            CheckParamsBase();
        }
        public override Type[] GetTps()
        {
            return new Type[1]{typeof(string)};
        }
        /// <summary>
        /// Returns a dedicated enumerator of calculation steps that gets this node through its func
        /// field.
        /// </summary>
        public override IEnumerable<Action> GetCalc()
        {
            LengthCalcEnumerator v = new LengthCalcEnumerator();
            v.func = this;
            return v;
        }
        /// <summary>
        /// The first byte is the same for every function class here; the second differs per class
        /// (Length 1, Num 2, KeyCode 3, DeflyNum 4, Str 5, CutStr 6). A loader must read them in
        /// the same order, before base.Save's data.
        /// </summary>
        public override void Save(BinaryWriter bw)
        {
            bw.Write((Byte)5);
            bw.Write((Byte)1);
            base.Save(bw);
        }
        public OptFunc_Length(OptExprBase[] par)
        {
            Initialize();

            this.par = par; name = "Length";
            CheckParams();
        }
        protected internal OptFunc_Length()
        {
            Initialize();
        }
        public override IOptFuncExpr Copy(OptExprBase[] par)
        {
            return (new OptFunc_Length(par));
        }
        /// <summary>
        /// Exposes the base class's step sequence, which this class's own GetCalc override hides.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.Action> GetParamCalcs()
        {
            return base.GetCalc();
        }
        /// <summary>
        /// A non-string result, including null, throws with argument index 0, the expected string
        /// type and the actual type, or null when the value is null.
        /// </summary>
        public void Calc()
        {
            Object o = par[0].GetRes();
            {
                if (o is System.String)
                    res = ((System.String)o).Length;
                else
                    throw new InvalidFuncParamTypesException(this, name, 0, typeof(string), o==null ? null : o.GetType());
            }
        }
        static OptFunc_Length()
        {
        }
    }
    
    /// <summary>
    /// Num(x) turns its argument into a number: numbers pass through, null becomes 0, and anything
    /// else goes through string-to-float conversion.
    /// </summary>
    public sealed class OptFunc_Num : OptNFuncExpr
    {
        public void Initialize()
        {
        }
        public OptFunc_Num(BinaryReader br, double[] nvn, string[] svn, object[] ovn)
            :
            base(br, "Num", nvn, svn, ovn)
        {
            Initialize();
        }
        /// <summary>
        /// Only the count is checked, because GetTps accepts any object and the conversion happens
        /// in Calc.
        /// </summary>
        public override void CheckParams()
        {
            if (par.Length!=1)
                throw new InvalidFuncParamCountException(this, name, 1, par.Length);

        }
        public override Type[] GetTps()
        {
            return new Type[1]{typeof(object)};
        }
        public override IEnumerable<Action> GetCalc()
        {
            NumCalcEnumerator v = new NumCalcEnumerator();
            v.func = this;
            return v;
        }
        public OptFunc_Num(OptExprBase[] par)
        {
            Initialize();

            this.par = par; name = "Num";
            CheckParams();
        }
        /// <summary>
        /// A value that is not a string reaches TryStrToFloat as null through the as cast; whenever
        /// TryStrToFloat reports failure, the call throws a type exception for argument 0.
        /// </summary>
        public void Calc()
        {
            object o = par[0].GetRes();
            {
                if (o is System.Double)
                    res = (System.Double)o;
                else
                    if ((o==null))
                    res = 0;
                else
                    if (!PABCSystem.PABCSystem.TryStrToFloat(o as System.String, ref res))
                    throw new InvalidFuncParamTypesException(this, name, 0, typeof(double), o==null ? null : o.GetType());
            }
        }
        /// <summary>
        /// Optimizes the argument and creates a new node only when the optimized argument is a
        /// different object; otherwise it keeps this one.
        /// </summary>
        public override IOptExpr Optimize()
        {
            OptExprBase new_par0 = par[0].Optimize() as OptExprBase;
            OptFunc_Num n_opt_func;
            if (new_par0!=par[0])
            {
                n_opt_func = new OptFunc_Num(new OptExprBase[1]{new_par0});
            }
            else
                n_opt_func = this;
            // An argument that is already numeric makes Num an identity, so the call is dropped
            // and the argument itself is returned.
            if (n_opt_func.par[0] is OptNExprBase)
                return n_opt_func.par[0];
            else
                if (n_opt_func.par[0] is IOptLiteralExpr)
            {
                // With a literal argument, the value is computed once at optimization time and
                // replaced by a numeric literal, so a bad string fails here instead of at
                // evaluation.
                n_opt_func.Calc();
                return new OptNLiteralExpr(n_opt_func.res);
            }
            return n_opt_func;
        }
        public override void Save(BinaryWriter bw)
        {
            bw.Write((Byte)5);
            bw.Write((Byte)2);
            base.Save(bw);
        }
        protected internal OptFunc_Num()
        {
            Initialize();
        }
        public override IOptFuncExpr Copy(OptExprBase[] par)
        {
            return (new OptFunc_Num(par));
        }
        public System.Collections.Generic.IEnumerable<System.Action> GetParamCalcs()
        {
            return base.GetCalc();
        }
        static OptFunc_Num()
        {
        }
    }
    
    /// <summary>
    /// KeyCode(s) maps a key given as text to a byte-sized key code, with its tables shared by all
    /// instances.
    /// </summary>
    public sealed class OptFunc_KeyCode : OptNFuncExpr
    {
        /// <summary>
        /// Single-character keys, stored in lower case, mapped to codes; filled only by LoadKeys.
        /// </summary>
        internal static Dictionary<char, Byte> lang_spec_keys = new Dictionary<char, Byte>();
        
        /// <summary>
        /// Multi-character key names, stored in lower case, mapped to codes.
        /// </summary>
        internal static Dictionary<string, Byte> named_keys = new Dictionary<string, Byte>();
        public void Initialize()
        {
        }
        public OptFunc_KeyCode(BinaryReader br, double[] nvn, string[] svn, object[] ovn)
            :
            base(br, "KeyCode", nvn, svn, ovn)
        {
            Initialize();
        }

        /// <summary>
        /// Reads the resource line by line and skips blank lines. It splits each line on '=': a
        /// one-character left side goes into lang_spec_keys, a longer one into named_keys, both
        /// lower-cased, and the right side is parsed as a Byte. A repeated key makes Add throw, as
        /// does a right side that is not a byte.
        /// </summary>
        internal static void LoadKeys(string fname)
        {
            using var f = new StreamReader(PABCSystem.PABCSystem.GetResourceStream(fname));
            string s;
            while (true)
            {
                if (f.EndOfStream) break;
                s = f.ReadLine();
                if (s == "") continue;
                string[] props = s.Split(new char[1] { '=' });
                if (props[0].Length == 1)
                    lang_spec_keys.Add(PABCSystem_implementation______.PABCSystem_implementation______.ToLower(props[0][0]), Byte.Parse(props[1]));
                else
                    named_keys.Add(props[0].ToLower(), Byte.Parse(props[1]));
            }
        }
        /// <summary>
        /// Runs once before the type is first used; an exception from LoadKeys here makes the whole
        /// KeyCode type unusable for the process.
        /// </summary>
        static OptFunc_KeyCode()
        {
            LoadKeys("RU.kkd");
            LoadKeys("Names.kkd");
        }
        public override void CheckParams()
        {

            CheckParamsBase();
        }
        public override Type[] GetTps()
        {
            return new Type[1]{typeof(string)};
        }
        public override IEnumerable<Action> GetCalc()
        {
            KeyCodeCalcEnumerator v = new KeyCodeCalcEnumerator();
            v.func = this;
            return v;
        }
        public override void Save(BinaryWriter bw)
        {
            bw.Write((Byte)5);
            bw.Write((Byte)3);
            base.Save(bw);
        }
        public OptFunc_KeyCode(OptExprBase[] par)
        {
            Initialize();

            this.par = par; name = "KeyCode";
            CheckParams();
        }
        protected internal OptFunc_KeyCode()
        {
            Initialize();
        }
        public override IOptFuncExpr Copy(OptExprBase[] par)
        {
            return (new OptFunc_KeyCode(par));
        }
        public System.Collections.Generic.IEnumerable<System.Action> GetParamCalcs()
        {
            return base.GetCalc();
        }
        /// <summary>
        /// Only a string argument is accepted; key is filled from it through Deconstruct, and
        /// anything else throws a type exception for argument 0.
        /// </summary>
        public void Calc()
        {
            object o = par[0].GetRes();
            string str = "";
            string key = "";
            bool is_str = false;
            if (PABCSystem.PABCSystem.__TypeCheckAndAssignForIsMatch<string>(o, ref str))
            {
                is_str = true;
                PABCSystem_implementation______.PABCSystem_implementation______.Deconstruct<string>(str, ref key);
            }
            if (is_str)
            {
                // One-character keys are resolved by character code, and longer ones by name
                // through named_keys after lower-casing; a name that is not in the table throws
                // from the dictionary indexer.
                if (key.Length == 1)
                {
                    switch ((uint)key[0])
                    {
                        // Codes 65 to 90 (upper-case Latin letters) and 48 to 57 (digits) are
                        // their own key codes.
                        case 65: case 66: case 67: case 68: case 69: case 70: case 71: case 72: case 73: case 74: case 75: case 76: case 77: case 78: case 79: case 80: case 81: case 82: case 83: case 84: case 85: case 86: case 87: case 88: case 89: case 90: 
                        res = (uint)key[0];
                        break;
                        case 48: case 49: case 50: case 51: case 52: case 53: case 54: case 55: case 56: case 57: 
                        res = (uint)key[0];
                        break;
                        // Codes 97 to 122 (lower-case Latin letters) move to upper case by
                        // subtracting 32; for example, 'a' (97) gives 65, the same code as 'A'.
                        case 97: case 98: case 99: case 100: case 101: case 102: case 103: case 104: case 105: case 106: case 107: case 108: case 109: case 110: case 111: case 112: case 113: case 114: case 115: case 116: case 117: case 118: case 119: case 120: case 121: case 122: 
                        res = key[0]-32;
                        break;
                        // Every other single character is lower-cased and looked up in
                        // lang_spec_keys; a character not in the table throws.
                        default: 
                        res = (uint)lang_spec_keys[PABCSystem_implementation______.PABCSystem_implementation______.ToLower(key[0])];
                        break;
                    }
                }
                else
                    res = (uint)named_keys[key.ToLower()];
            }
            else
            {
                throw new InvalidFuncParamTypesException(this, name, 0, typeof(string), o==null ? null : o.GetType());
            }
        }
    }
    
    /// <summary>
    /// DeflyNum(x) requires a numeric value: a string argument triggers the ifnot handler, and
    /// other values are converted to a number.
    /// </summary>
    public sealed class OptFunc_DeflyNum : OptNFuncExpr
    {
        /// <summary>
        /// Called when the argument is a string; it defaults to DefaultIfNot, which throws, but a
        /// supplied handler may do something else and let the call continue.
        /// </summary>
        internal Action ifnot;
        public void Initialize()
        {
        }
        public OptFunc_DeflyNum(BinaryReader br, double[] nvn, string[] svn, object[] ovn)
            :
            base(br, "DeflyNum", nvn, svn, ovn)
        {
            Initialize();
            ifnot = DefaultIfNot;
        }
        internal void DefaultIfNot()
        {
            throw new ExpectedNumValueException(this);
        }
        /// <summary>
        /// Besides the count, a statically string-typed argument triggers ifnot already when the
        /// node is built, not just at evaluation.
        /// </summary>
        public override void CheckParams()
        {
            if (par.Length!=1)
                throw new InvalidFuncParamCountException(this, name, 1, par.Length);
            if (par[0] is OptSExprBase)
                ifnot();
        }
        public OptFunc_DeflyNum(OptExprBase[] par, FallbackHandler ifnot)
        {
            Initialize();

            this.par = par; name = "DeflyNum";
            // ifnot is set before CheckParams runs, because CheckParams may call it; a null
            // handler falls back to DefaultIfNot.
            this.ifnot = (ifnot==null ? new FallbackHandler(DefaultIfNot) : ifnot).Invoke;
            CheckParams();
        }
        public override Type[] GetTps()
        {
            return new Type[1]{typeof(object)};
        }
        /// <summary>
        /// A rebuilt node keeps the current handler by wrapping ifnot.Invoke in a new
        /// FallbackHandler.
        /// </summary>
        public override IOptExpr Optimize()
        {
            OptExprBase new_par0 = par[0].Optimize() as OptExprBase;
            OptFunc_DeflyNum n_opt_func;
            if (new_par0!=par[0])
            {
                n_opt_func = new OptFunc_DeflyNum(new OptExprBase[1]{new_par0}, ifnot!=null ? new FallbackHandler(ifnot.Invoke) : null);
            }
            else
                n_opt_func = this;
            CheckParams();
            // A numeric argument is returned directly, and a null literal folds to the numeric
            // literal 0.
            if (n_opt_func.par[0] is OptNExprBase)
                return n_opt_func.par[0];
            else
                if (n_opt_func.par[0] is OptNullLiteralExpr)
                return new OptNLiteralExpr(0);
            return n_opt_func;
        }
        public override IEnumerable<Action> GetCalc()
        {
            DeflyNumCalcEnumerator v = new DeflyNumCalcEnumerator();
            v.func = this;
            return v;
        }
        public override void Save(BinaryWriter bw)
        {
            bw.Write((Byte)5);
            bw.Write((Byte)4);
            base.Save(bw);
        }
        protected internal OptFunc_DeflyNum()
        {
            Initialize();
        }
        public override IOptFuncExpr Copy(OptExprBase[] par)
        {
            // Copies made through this method get the default throwing handler, not this node's
            // ifnot.
            return (new OptFunc_DeflyNum(par, null));
        }
        public System.Collections.Generic.IEnumerable<System.Action> GetParamCalcs()
        {
            return base.GetCalc();
        }
        /// <summary>
        /// A string result calls ifnot; if the handler returns without throwing, res keeps its
        /// previous value.
        /// </summary>
        public void Calc()
        {
            object o = par[0].GetRes();
            if (o is System.String)
                ifnot();
            else
                res = OptExprBase.ObjToNumUnsafe(o);
        }
        static OptFunc_DeflyNum()
        {
        }
    }
    
    /// <summary>
    /// Str(x) turns any argument into its string form through OptExprBase.ObjToStr.
    /// </summary>
    public sealed class OptFunc_Str : OptSFuncExpr
    {
        public void Initialize()
        {
        }
        public OptFunc_Str(BinaryReader br, double[] nvn, string[] svn, object[] ovn)
            :
            base(br, "Str", nvn, svn, ovn)
        {
            Initialize();
        }
        public override void CheckParams()
        {
            if (par.Length!=1)
                throw new InvalidFuncParamCountException(this, name, 1, par.Length);

        }
        public OptFunc_Str(OptExprBase[] par)
        {
            Initialize();

            this.par = par; name = "Str";
            CheckParams();
        }
        public override Type[] GetTps()
        {
            return new Type[1]{typeof(object)};
        }
        /// <summary>
        /// An argument that is already a string expression is returned directly, and a literal is
        /// converted once into a string literal; otherwise the possibly rebuilt call is kept.
        /// </summary>
        public override IOptExpr Optimize()
        {
            OptExprBase new_par0 = par[0].Optimize() as OptExprBase;
            OptFunc_Str n_opt_func;
            if (new_par0!=par[0])
            {
                n_opt_func = new OptFunc_Str(new OptExprBase[1]{new_par0});
            }
            else
                n_opt_func = this;
            if (n_opt_func.par[0] is OptSExprBase)
                return n_opt_func.par[0];
            else
                if (n_opt_func.par[0] is IOptLiteralExpr)
                return new OptSLiteralExpr(OptExprBase.ObjToStr(n_opt_func.par[0].GetRes()));
            return n_opt_func;
        }
        public override IEnumerable<Action> GetCalc()
        {
            StrCalcEnumerator v = new StrCalcEnumerator();
            v.func = this;
            return v;
        }
        public override void Save(BinaryWriter bw)
        {
            bw.Write((Byte)5);
            bw.Write((Byte)5);
            base.Save(bw);
        }
        protected internal OptFunc_Str()
        {
            Initialize();
        }
        public override IOptFuncExpr Copy(OptExprBase[] par)
        {
            return (new OptFunc_Str(par));
        }
        public System.Collections.Generic.IEnumerable<System.Action> GetParamCalcs()
        {
            return base.GetCalc();
        }
        public void Calc()
        {
            res = OptExprBase.ObjToStr(par[0].GetRes());
        }
        static OptFunc_Str()
        {
        }
    }
    
    /// <summary>
    /// CutStr(s, a, b) returns the characters of s from index a to index b inclusive, after
    /// rounding and ordering the two indexes.
    /// </summary>
    public sealed class OptFunc_CutStr : OptSFuncExpr
    {
        public void Initialize()
        {
        }
        public OptFunc_CutStr(BinaryReader br, double[] nvn, string[] svn, object[] ovn)
            :
            base(br, "CutStr", nvn, svn, ovn)
        {
            Initialize();
        }
        public override void CheckParams()
        {

            CheckParamsBase();
        }
        public OptFunc_CutStr(OptExprBase[] par)
        {
            Initialize();

            this.par = par; name = "CutStr";
            CheckParams();
        }
        public override Type[] GetTps()
        {
            return new Type[3]{typeof(string), typeof(double), typeof(double)};
        }
        public override IEnumerable<Action> GetCalc()
        {
            CutStrCalcEnumerator v = new CutStrCalcEnumerator();
            v.func = this;
            return v;
        }
        public override void Save(BinaryWriter bw)
        {
            bw.Write((Byte)5);
            bw.Write((Byte)6);
            base.Save(bw);
        }
        protected internal OptFunc_CutStr()
        {
            Initialize();
        }
        public override IOptFuncExpr Copy(OptExprBase[] par)
        {
            return (new OptFunc_CutStr(par));
        }
        public System.Collections.Generic.IEnumerable<System.Action> GetParamCalcs()
        {
            return base.GetCalc();
        }
        /// <summary>
        /// Both indexes are converted and checked for NaN or infinity before the string is read.
        /// </summary>
        public void Calc()
        {
            double d1 = OptExprBase.ObjToNum(par[1].GetRes());
            double d2 = OptExprBase.ObjToNum(par[2].GetRes());
            if (System.Double.IsNaN(d1) || System.Double.IsInfinity(d1))
                throw new CannotConvertToIntException(this, d1);
            if (System.Double.IsNaN(d2) || System.Double.IsInfinity(d2))
                throw new CannotConvertToIntException(this, d2);
            // Adding 0.5 and then building a BigInteger, which drops the fraction, rounds halves
            // up for non-negative values: 2.4 gives 2, and 2.5 gives 3. BigInteger keeps very
            // large doubles exact, so the range checks compare true values.
            var bi1 = new System.Numerics.BigInteger(d1 + 0.5);
            var bi2 = new System.Numerics.BigInteger(d2 + 0.5);
            // Ordering the indexes makes CutStr(s, 3, 1) equal to CutStr(s, 1, 3).
            if (bi2 < bi1) PABCSystem.PABCSystem.Swap<System.Numerics.BigInteger>(ref bi1, ref bi2);
            // res holds the source string before the range checks, so a thrown
            // CutOutOfRangeException can carry it.
            res = OptExprBase.ObjToStr(par[0].GetRes());
            if (bi1 < 0 || bi2 < 0)
                throw new CutOutOfRangeException(this, res, bi1, bi2);
            // Both indexes must lie in 0..Length-1, so an empty string always throws here.
            if (bi1 >= res.Length || bi2 >= res.Length)
                throw new CutOutOfRangeException(this, res, bi1, bi2);
            // The int casts happen only after the range checks, so both values fit. For example,
            // "hello" with 1 and 3 gives Substring(1, 3), which is "ell".
            int i1 = (int)bi1, i2 = (int)bi2;
            res = res.Substring(i1, i2 - i1 + 1);
        }
        static OptFunc_CutStr()
        {
        }
    }
    
}
namespace ExprParser_implementation______
{
    
    using ExprParser;
    
    /// <summary>
    /// Answers whether a name is a known string or numeric variable; both sets must be assigned,
    /// since the parameterless constructor leaves them unset.
    /// </summary>
    public class ScopeLookup
    {
        public System.Collections.Generic.HashSet<string> StringVarNames;
        
        public System.Collections.Generic.HashSet<string> NumVarNames;
        public void InitScope()
        {
        }
        /// <summary>
        /// The sets are stored by reference, so later changes to the caller's sets show up in
        /// lookups.
        /// </summary>
        public ScopeLookup(System.Collections.Generic.HashSet<string> _svn, System.Collections.Generic.HashSet<string> _nvn)
        {
            InitScope(); 
            StringVarNames = _svn;
            NumVarNames = _nvn;
        }
        public Boolean ContainsStringVar(string name)
        {
            return StringVarNames.Contains(name);
        }
        public Boolean ContainsNumVar(string name)
        {
            return NumVarNames.Contains(name);
        }
        protected internal ScopeLookup()
        {
            InitScope();
        }
        static ScopeLookup()
        {
        }
    }
    
    /// <summary>
    /// Like ScopeLookup, but it also tracks object-valued variable names; the constructor takes the
    /// string, object and numeric sets in that order.
    /// </summary>
    public class FullScopeLookup
    {
        public System.Collections.Generic.HashSet<string> StringVarNames;
        
        public System.Collections.Generic.HashSet<string> ObjVarNames;
        
        public System.Collections.Generic.HashSet<string> NumVarNames;
        public void InitScope()
        {
        }
        public FullScopeLookup(System.Collections.Generic.HashSet<string> _svn, System.Collections.Generic.HashSet<string> _ovn, System.Collections.Generic.HashSet<string> _nvn)
        {
            InitScope();

            StringVarNames = _svn;
            ObjVarNames = _ovn; 
            NumVarNames = _nvn;
        }
        public Boolean ContainsStringVar(string name)
        {
            return StringVarNames.Contains(name);
        }
        /// <summary>
        /// Membership test in ObjVarNames only; a name held in one of the other sets returns false
        /// here.
        /// </summary>
        public Boolean ContainsObjVar(string name)
        {
            return ObjVarNames.Contains(name);
        }
        public Boolean ContainsNumVar(string name)
        {
            return NumVarNames.Contains(name);
        }
        protected internal FullScopeLookup()
        {
            InitScope();
        }
        static FullScopeLookup()
        {
        }
    }
    
}
