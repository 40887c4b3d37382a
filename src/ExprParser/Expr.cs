using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ExprParser;
namespace ExprParser
{
    public class EmptyExprException: ExprParsingException
    {

        protected internal EmptyExprException()
        {
            InitializeEmptyExpr();
        }
        public EmptyExprException(string text, int pos)
            : base(text, $"Empty expression at {pos}", new KeyValuePair<string, object>("pos", pos))
        {
            InitializeEmptyExpr();
        }
        static EmptyExprException()
        {
        }
        public void InitializeEmptyExpr()
        {
        }
    }

    public class CanNotParseException: ExprParsingException
    {

        protected internal CanNotParseException()
        {
            InitializeCanNotParse();
        }
        public CanNotParseException(string text, int pos)
            : base(text, $"Can not parse the operand at {pos}", new KeyValuePair<string, object>("pos", pos))
        {
            InitializeCanNotParse();
        }
        static CanNotParseException()
        {
        }
        public void InitializeCanNotParse()
        {
        }
    }

    public class InvalidUseOfStrCut: ExprParsingException
    {

        protected internal InvalidUseOfStrCut()
        {
            InitializeInvalidUseOfStrCut();
        }
        static InvalidUseOfStrCut()
        {
        }
        public void InitializeInvalidUseOfStrCut()
        {
        }
    }

    public class InvalidVarException: ExprParsingException
    {

        protected internal InvalidVarException()
        {
            InitializeInvalidVar();
        }
        public InvalidVarException(string name, string why)
            : base(name, why)
        {
            InitializeInvalidVar();
        }
        static InvalidVarException()
        {
        }
        public void InitializeInvalidVar()
        {
        }
    }

    public abstract class ExprCompilingException: Exception
    {
        public object Sender;
        public Dictionary<string, object> ExtraInfo;

        public ExprCompilingException(object Sender, string text, params KeyValuePair<string, object>[] d)
            : 
            base($"Compiling exception in [> {Sender} <]: {text}")
        {
            InitializeExtraInfo();
            this.Sender = Sender;
            foreach (var kvp in d)
                ExtraInfo.Add(kvp.Key, kvp.Value);
        }
        protected internal ExprCompilingException()
        {
            InitializeExtraInfo();
        }
        static ExprCompilingException()
        {
        }
        public void InitializeExtraInfo()
        {
            ExtraInfo = new Dictionary<string, object>();
        }
    }

    public class UnknownFunctionNameException: ExprCompilingException
    {

        protected internal UnknownFunctionNameException()
        {
            InitializeUnknownFunctionName();
        }
        public UnknownFunctionNameException(FuncExpr Sender, string name)
            : base(Sender, $"Unknown function {name}", new KeyValuePair<string, object>("name", name))
        {
            InitializeUnknownFunctionName();
        }
        static UnknownFunctionNameException()
        {
        }
        public void InitializeUnknownFunctionName()
        {
        }
    }

    public class InvalidFuncParamCountException: ExprCompilingException
    {

        protected internal InvalidFuncParamCountException()
        {
            InitializeInvalidFuncParamCount();
        }
        public InvalidFuncParamCountException(object Sender, string name, int expected, int count)
            : base(Sender, $"Function {name} takes {expected} parameters, not {count}", new KeyValuePair<string, object>("name", name), new KeyValuePair<string, object>("expected", expected), new KeyValuePair<string, object>("count", count))
        {
            InitializeInvalidFuncParamCount();
        }
        static InvalidFuncParamCountException()
        {
        }
        public void InitializeInvalidFuncParamCount()
        {
        }
    }

    public class InvalidFuncParamTypesException: ExprCompilingException
    {

        protected internal InvalidFuncParamTypesException()
        {
            InitializeInvalidFuncParamTypes();
        }
        public InvalidFuncParamTypesException(object Sender, string name, int index, Type expected, Type type)
            : base(Sender, $"Parameter {index} of function {name} must be {expected}, not {type}", new KeyValuePair<string, object>("name", name), new KeyValuePair<string, object>("index", index), new KeyValuePair<string, object>("expected", expected), new KeyValuePair<string, object>("type", type))
        {
            InitializeInvalidFuncParamTypes();
        }
        static InvalidFuncParamTypesException()
        {
        }
        public void InitializeInvalidFuncParamTypes()
        {
        }
    }

    public class CannotSubStringExprException: ExprCompilingException
    {

        protected internal CannotSubStringExprException()
        {
            InitializeCannotSubString();
        }
        public CannotSubStringExprException(object Sender, List<OptExprBase> Negative)
            : base(Sender, "Can not subtract from a string", new KeyValuePair<string, object>("Negative", Negative))
        {
            InitializeCannotSubString();
        }
        static CannotSubStringExprException()
        {
        }
        public void InitializeCannotSubString()
        {
        }
    }

    public class CannotDivStringExprException: ExprCompilingException
    {

        protected internal CannotDivStringExprException()
        {
            InitializeCannotDivString();
        }
        public CannotDivStringExprException(object Sender, List<OptExprBase> Negative)
            : base(Sender, "Can not divide by a string", new KeyValuePair<string, object>("Negative", Negative))
        {
            InitializeCannotDivString();
        }
        static CannotDivStringExprException()
        {
        }
        public void InitializeCannotDivString()
        {
        }
    }

    public class CannotMltALotStringsException: ExprCompilingException
    {

        protected internal CannotMltALotStringsException()
        {
            InitializeCannotMltALotStrings();
        }
        public CannotMltALotStringsException(object Sender, object strings)
            : base(Sender, "Can not multiply a string by a string", new KeyValuePair<string, object>("strings", strings))
        {
            InitializeCannotMltALotStrings();
        }
        static CannotMltALotStringsException()
        {
        }
        public void InitializeCannotMltALotStrings()
        {
        }
    }

    public class CannotPowStringException: ExprCompilingException
    {

        protected internal CannotPowStringException()
        {
            InitializeCannotPowString();
        }
        public CannotPowStringException(object Sender)
            : base(Sender, "Can not raise a string to a power or a number to a string")
        {
            InitializeCannotPowString();
        }
        static CannotPowStringException()
        {
        }
        public void InitializeCannotPowString()
        {
        }
    }

    public class TooBigStringException: ExprCompilingException
    {

        protected internal TooBigStringException()
        {
            InitializeTooBigString();
        }
        public TooBigStringException(object Sender, System.Numerics.BigInteger length)
            : base(Sender, $"The string would be {length} characters long", new KeyValuePair<string, object>("length", length))
        {
            InitializeTooBigString();
        }
        static TooBigStringException()
        {
        }
        public void InitializeTooBigString()
        {
        }
    }

    public class CanNotMltNegStringException: ExprCompilingException
    {

        protected internal CanNotMltNegStringException()
        {
            InitializeCanNotMltNegString();
        }
        public CanNotMltNegStringException(object Sender, System.Numerics.BigInteger count)
            : base(Sender, $"Can not repeat a string {count} times", new KeyValuePair<string, object>("count", count))
        {
            InitializeCanNotMltNegString();
        }
        static CanNotMltNegStringException()
        {
        }
        public void InitializeCanNotMltNegString()
        {
        }
    }

    public class ExpectedNumValueException: ExprCompilingException
    {

        protected internal ExpectedNumValueException()
        {
            InitializeExpectedNumValue();
        }
        public ExpectedNumValueException(object Sender)
            : base(Sender, "Expected a number")
        {
            InitializeExpectedNumValue();
        }
        static ExpectedNumValueException()
        {
        }
        public void InitializeExpectedNumValue()
        {
        }
    }

    public class CannotConvertToIntException: ExprCompilingException
    {

        protected internal CannotConvertToIntException()
        {
            InitializeCannotConvertToInt();
        }
        public CannotConvertToIntException(object Sender, double value)
            : base(Sender, $"Can not convert {value} to an integer", new KeyValuePair<string, object>("value", value))
        {
            InitializeCannotConvertToInt();
        }
        public CannotConvertToIntException(object Sender, System.Numerics.BigInteger value)
            : base(Sender, $"Can not convert {value} to an integer", new KeyValuePair<string, object>("value", value))
        {
            InitializeCannotConvertToInt();
        }
        static CannotConvertToIntException()
        {
        }
        public void InitializeCannotConvertToInt()
        {
        }
    }

    public class CutOutOfRangeException: ExprCompilingException
    {

        protected internal CutOutOfRangeException()
        {
            InitializeCutOutOfRange();
        }
        public CutOutOfRangeException(object Sender, string str, System.Numerics.BigInteger from, System.Numerics.BigInteger to)
            : base(Sender, $"Cut {from}..{to} is out of the string \"{str}\"", new KeyValuePair<string, object>("str", str), new KeyValuePair<string, object>("from", from), new KeyValuePair<string, object>("to", to))
        {
            InitializeCutOutOfRange();
        }
        static CutOutOfRangeException()
        {
        }
        public void InitializeCutOutOfRange()
        {
        }
    }

    public abstract class LoadException: InnerException
    {

        public LoadException(string text, params KeyValuePair<string, object>[] d)
            : 
            base(null, $"LoadException: {text}", d)
        {
            InitializeLoad();
        }
        protected internal LoadException()
        {
            InitializeLoad();
        }
        static LoadException()
        {
        }
        public void InitializeLoad()
        {
        }
    }

    public class InvalidExprTException: LoadException
    {

        protected internal InvalidExprTException()
        {
            InitializeInvalidExprT();
        }
        public InvalidExprTException(byte expr_t, byte sub_t)
            : base($"Invalid expression type {expr_t}.{sub_t}", new KeyValuePair<string, object>("expr_t", expr_t), new KeyValuePair<string, object>("sub_t", sub_t))
        {
            InitializeInvalidExprT();
        }
        static InvalidExprTException()
        {
        }
        public void InitializeInvalidExprT()
        {
        }
    }

    public class InvalidFuncTException: LoadException
    {

        protected internal InvalidFuncTException()
        {
            InitializeInvalidFuncT();
        }
        public InvalidFuncTException(byte sub_t)
            : base($"Invalid function type {sub_t}", new KeyValuePair<string, object>("sub_t", sub_t))
        {
            InitializeInvalidFuncT();
        }
        static InvalidFuncTException()
        {
        }
        public void InitializeInvalidFuncT()
        {
        }
    }

    public abstract class Expr
    {
        public static System.Globalization.NumberFormatInfo NumberFormat;

        public void InitializeExpr()
        {
        }
        public Expr()
        {
            InitializeExpr();
        }
        public static Expr FromString(string text, int start, int end)
        {
            var builder = new ExprParser_implementation______.CoordBuilder();
            builder.Counter = new ExprParser_implementation______.IndexCounter(start);
            builder.Coords = new List<ExprParser_implementation______.ExprCoord>();
            if (builder.Counter.Index > end)
                throw new EmptyExprException(text, builder.Counter.Index);
            var first = text[builder.Counter.Index - 1];
            switch (first)
            {
                case '+':
                    builder.curr.Op = ExprParser_implementation______.ArithOp.none;
                    builder.Counter.Index = builder.Counter.Index + 1;
                    builder.curr.Start = builder.Counter.Index;
                    break;
                case '-':
                    builder.curr.Op = ExprParser_implementation______.ArithOp.minus;
                    builder.Counter.Index = builder.Counter.Index + 1;
                    builder.curr.Start = builder.Counter.Index;
                    break;
                case '"':
                    builder.curr.Op = ExprParser_implementation______.ArithOp.none;
                    builder.curr.Start = builder.Counter.Index;
                    builder.Counter.Index = ExprParser_implementation______.ExprParser_implementation______.FindNext(text, builder.Counter.Index + 1, '"') + 1;
                    break;
                default:
                    if (PABCSystem_implementation______.PABCSystem_implementation______.IsDigit(first)
                        || PABCSystem_implementation______.PABCSystem_implementation______.IsLetter(first)
                        || first == '_'
                        || first == '('
                        || first == ')')
                    {
                        builder.curr.Op = ExprParser_implementation______.ArithOp.none;
                        builder.curr.Start = builder.Counter.Index;
                    }
                    else
                        throw new InvalidCharException(text, builder.Counter.Index);
                    break;
            }
            while (builder.Counter.Index != end + 1)
            {
                if (builder.Counter.Index > end + 1)
                    throw new ReadingOutOfRangeException(text, builder.Counter.Index);
                switch (text[builder.Counter.Index - 1])
                {
                    case '(':
                        builder.Counter.Index = ExprParser_implementation______.ExprParser_implementation______.FindNext(text, builder.Counter.Index + 1, ')') + 1;
                        break;
                    case '"':
                        builder.Counter.Index = ExprParser_implementation______.ExprParser_implementation______.FindNext(text, builder.Counter.Index + 1, '"') + 1;
                        break;
                    case '[':
                        builder.Counter.Index = ExprParser_implementation______.ExprParser_implementation______.FindNext(text, builder.Counter.Index + 1, ']') + 1;
                        break;
                    case '+':
                        builder.AdvanceTo(ExprParser_implementation______.ArithOp.plus);
                        break;
                    case '-':
                        builder.AdvanceTo(ExprParser_implementation______.ArithOp.minus);
                        break;
                    case '*':
                        builder.AdvanceTo(ExprParser_implementation______.ArithOp.mlt);
                        break;
                    case '/':
                        builder.AdvanceTo(ExprParser_implementation______.ArithOp.divide);
                        break;
                    case '^':
                        builder.AdvanceTo(ExprParser_implementation______.ArithOp.pow);
                        break;
                    default:
                        builder.Counter.Index = builder.Counter.Index + 1;
                        break;
                }
            }
            builder.curr.End = end;
            builder.Coords.Add(builder.curr);
            if (builder.Coords.Count > 1)
                return ExprParser_implementation______.ExprParser_implementation______.ParseOrderedOps(text, builder.Coords);
            else if (builder.Coords[0].Op == ExprParser_implementation______.ArithOp.minus)
            {
                var negated = new PlusExpr();
                negated.Negative.Add(
                            ExprParser_implementation______.ExprParser_implementation______.GetSimpleExpr(text, builder.Coords[0]));
                return negated;
            }
            else
            {
                return ExprParser_implementation______.ExprParser_implementation______.GetSimpleExpr(text, builder.Coords[0]);
            }
        }
        public static Expr FromString(string text)
        {
            return FromString(text, 1, text.Length);
        }
        static Expr()
        {
            NumberFormat = new System.Globalization.NumberFormatInfo();
        }
    }

    public sealed class NLiteralExpr: Expr
    {
        internal double val;

        public void InitializeLiteral()
        {
        }
        internal NLiteralExpr(double val)
        {
            InitializeLiteral();
            this.val = val;
        }
        protected internal NLiteralExpr()
        {
            InitializeLiteral();
        }
        public override string ToString()
        {
            var s = "";
            s = val.ToString(Expr.NumberFormat);
            return s;
        }
        static NLiteralExpr()
        {
        }
    }

    public sealed class SLiteralExpr: Expr
    {
        internal string val;

        public void EnsureValue()
        {
            if (string.IsNullOrEmpty(val))
                val = "";
        }
        internal SLiteralExpr(string val)
        {
            EnsureValue();
            this.val = val;
        }
        protected internal SLiteralExpr()
        {
            EnsureValue();
        }
        public override string ToString()
        {
            var s = "";
            s = string.Format("\"{0}\"", val);
            return s;
        }
        static SLiteralExpr()
        {
        }
    }

    public abstract class ComplexExpr: Expr
    {
        internal List<Expr> Positive;
        internal List<Expr> Negative;

        public void InitializeOperands()
        {
            this.Positive = new List<Expr>();
            this.Negative = new List<Expr>();
        }
        public ComplexExpr()
        {
            InitializeOperands();
        }
        static ComplexExpr()
        {
        }
    }

    public sealed class PlusExpr: ComplexExpr
    {

        public void InitializePlus()
        {
        }
        public PlusExpr()
        {
            InitializePlus();
        }
        public override string ToString()
        {
            var s = "";
            s = string.Format("({0}-{1})", PABCSystem_implementation______.PABCSystem_implementation______.JoinIntoString<Expr>(Positive, "+"), PABCSystem_implementation______.PABCSystem_implementation______.JoinIntoString<Expr>(Negative, "-"));
            return s;
        }
        static PlusExpr()
        {
        }
    }

    public sealed class MltExpr: ComplexExpr
    {

        public void InitializeMlt()
        {
        }
        public MltExpr()
        {
            InitializeMlt();
        }
        public override string ToString()
        {
            var s = "";
            s = string.Format("({0}/{1})", PABCSystem_implementation______.PABCSystem_implementation______.JoinIntoString<Expr>(Positive, "*"), PABCSystem_implementation______.PABCSystem_implementation______.JoinIntoString<Expr>(Negative, "/"));
            return s;
        }
        static MltExpr()
        {
        }
    }

    public sealed class PowExpr: ComplexExpr
    {

        public void InitializePow()
        {
        }
        public PowExpr()
        {
            InitializePow();
        }
        public override string ToString()
        {
            var s = "";
            s = string.Format("({0}^{1})", Positive.First(), PABCSystem_implementation______.PABCSystem_implementation______.JoinIntoString<Expr>(Positive.Skip(1), "^"));
            return s;
        }
        static PowExpr()
        {
        }
    }

    public sealed class FuncExpr: Expr
    {
        internal string name;
        internal Expr[] Parameters;

        public void EnsureFunctionName()
        {
            if (string.IsNullOrEmpty(name))
                name = "";
        }
        protected internal Expr ParseArgument(string arg)
        {
            return Expr.FromString(arg);
        }
        internal FuncExpr(string name, string[] par)
        {
            EnsureFunctionName();
            this.name = name;
            this.Parameters = PABCSystem_implementation______.PABCSystem_implementation______.ConvertAll<string, Expr>(par, new Func<string, Expr>(ParseArgument));
        }
        protected internal FuncExpr()
        {
            EnsureFunctionName();
        }
        public override string ToString()
        {
            var s = "";
            s = string.Format("{0}({1})", name, PABCSystem_implementation______.PABCSystem_implementation______.JoinIntoString<Expr>(Parameters, ","));
            return s;
        }
        static FuncExpr()
        {
        }
    }

    public sealed class VarExpr: Expr
    {
        internal string name;

        public void EnsureVariableName()
        {
            if (string.IsNullOrEmpty(name))
                name = "";
        }
        internal VarExpr(string name)
        {
            EnsureVariableName();
            this.name = name;
        }
        protected internal VarExpr()
        {
            EnsureVariableName();
        }
        public override string ToString()
        {
            var s = "";
            s = name;
            return s;
        }
        static VarExpr()
        {
        }
    }

    public abstract class OptExprBase: IOptExpr
    {
        protected internal static System.Globalization.NumberFormatInfo NumberFormat;

        public abstract Type GetResType();
        public abstract object GetRes();
        public abstract bool IsSame(IOptExpr oe);
        public void InitializeOptExpr()
        {
        }
        public static string ObjToStr(object o)
        {
            var s = "";
            if (o == null)
                s = "";
            else
                if (o is string)
                    s = o as string;
                else
                    s = ((double)o).ToString(NumberFormat);
            return s;
        }
        public static double ObjToNum(object o)
        {
            var number = 0.0d;
            if (o != null)
            {
                if (o is string)
                    throw new ExpectedNumValueException(o);
                number = (double)o;
            }
            return number;
        }
        protected internal virtual IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
        {
            return this;
        }
        public virtual IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
        {
            var unfixer = new VarUnfixer(nn, ns, no);
            return TransformAllSubExprs(new Func<IOptExpr, IOptExpr>(unfixer.UnfixSubExpr));
        }
        public virtual void Save(BinaryWriter bw)
        {
            throw new SaveNotImplementedException(this);
        }
        public OptExprBase()
        {
            InitializeOptExpr();
        }
        public static OptExprBase Load(BinaryReader br, double[] nv, string[] sv, object[] ov)
        {
            var expr_t = br.ReadByte();
            var sub_t = br.ReadByte();
            switch (expr_t)
            {
                case 1:
                    switch (sub_t)
                    {
                        case 1:
                            return new OptNLiteralExpr(br.ReadDouble());
                        case 2:
                            return new OptSLiteralExpr(br.ReadString());
                        case 3:
                            return new OptNullLiteralExpr();
                        default:
                            throw new InvalidExprTException(expr_t, sub_t);
                    }
                case 2:
                    switch (sub_t)
                    {
                        case 1:
                            return new OptNNPlusExpr(br, nv, sv, ov);
                        case 2:
                            return new OptSSPlusExpr(br, nv, sv, ov);
                        case 4:
                            return new OptOPlusExpr(br, nv, sv, ov);
                        default:
                            throw new InvalidExprTException(expr_t, sub_t);
                    }
                case 3:
                    switch (sub_t)
                    {
                        case 1:
                            return new OptNNMltExpr(br, nv, sv, ov);
                        case 2:
                            return new OptSNMltExpr(br, nv, sv, ov);
                        case 4:
                            return new OptOMltExpr(br, nv, sv, ov);
                        default:
                            throw new InvalidExprTException(expr_t, sub_t);
                    }
                case 4:
                    switch (sub_t)
                    {
                        case 1:
                            return new OptNPowExpr(br, nv, sv, ov);
                        default:
                            throw new InvalidExprTException(expr_t, sub_t);
                    }
                case 5:
                    return ExprParser_implementation______.ExprParser_implementation______.LoadFunc(br, sub_t, nv, sv, ov) as OptExprBase;
                case 6:
                    switch (sub_t)
                    {
                        case 1:
                            return new OptNVarExpr(br, nv);
                        case 2:
                            return new OptSVarExpr(br, sv);
                        case 3:
                            return new OptOVarExpr(br, ov);
                        default:
                            throw new InvalidExprTException(expr_t, sub_t);
                    }
                default:
                    throw new InvalidExprTException(expr_t, sub_t);
            }
        }
        public virtual IEnumerable<System.Action> GetCalc()
        {
            return new System.Action[0];
        }
        public static OptNExprBase AsDefinitelyNumExpr(OptExprBase o, System.Action ifnot)
        {
            return new ExprParser_implementation______.OptFunc_DeflyNum(
                                new OptExprBase[]
                                {
                                    o
                                }, 
                                ifnot != null ? 
                                new ExprParser_implementation______.FallbackHandler(
                                ifnot.Invoke) : null);
        }
        public static OptSExprBase AsStrExpr(OptExprBase o)
        {
            return new ExprParser_implementation______.OptFunc_Str(
                                new OptExprBase[]
                                {
                                    o
                                });
        }
        public virtual string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            var s = "";
            s = string.Format("{0}(.ToString not found)", this.GetType());
            return s;
        }
        public IOptExpr OptimizeSubExpr(IOptExpr e)
        {
            return e.Optimize();
        }
        public virtual IOptExpr Optimize()
        {
            return TransformAllSubExprs(new Func<IOptExpr, IOptExpr>(OptimizeSubExpr));
        }
        internal Type GetDebugType()
        {
            return GetType();
        }
        internal Type DebugType
        {
            get
            {
                return GetDebugType();
            }
        }
        protected internal virtual void ExecuteOnEverySubExpr(Action<IOptExpr> p)
        {
            var visitor = new SubExprVisitor(p);
            TransformAllSubExprs(new Func<IOptExpr, IOptExpr>(visitor.Visit));
        }
        public virtual IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
        {
            var fixer = new VarFixer(sn, ss, so, nn, ns, no);
            return TransformAllSubExprs(new Func<IOptExpr, IOptExpr>(fixer.FixSubExpr));
        }
        public virtual IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
        {
            var fixer = new FinalVarFixer(sn, ss, so, nn, ns, no);
            return TransformAllSubExprs(new Func<IOptExpr, IOptExpr>(fixer.FinalFixSubExpr));
        }
        public void ClampListsSubExpr(IOptExpr e)
        {
            e.ClampLists();
        }
        public virtual void ClampLists()
        {
            ExecuteOnEverySubExpr(new Action<IOptExpr>(ClampListsSubExpr));
        }
        public virtual IOptExpr ReplaceVar(string vn, OptExprBase oe)
        {
            var replacer = new VarReplacer(vn, oe);
            return TransformAllSubExprs(new Func<IOptExpr, IOptExpr>(replacer.ReplaceSubExpr));
        }
        public virtual void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S)
        {
            var deducer = new TypeDeducer(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn);
            if (this is OptNExprBase && !CB_N)
                throw new ConflictingExprTypesException(null, null);
            if (this is OptSExprBase && !CB_S)
                throw new ConflictingExprTypesException(null, null);
            ExecuteOnEverySubExpr(new Action<IOptExpr>(deducer.DeduceSubExpr));
        }
        public static double ObjToNumUnsafe(object o)
        {
            var number = 0.0d;
            if (o != null)
                number = (double)o;
            return number;
        }
        static OptExprBase()
        {
            NumberFormat = new System.Globalization.NumberFormatInfo();
        }
    }

    public abstract class OptNExprBase: OptExprBase
    {
        public double res;

        public void InitializeNumResult()
        {
        }
        public OptNExprBase()
        {
            InitializeNumResult();
        }
        public override object GetRes()
        {
            return res;
        }
        public override Type GetResType()
        {
            return typeof(double);
        }
        static OptNExprBase()
        {
        }
    }

    public abstract class OptSExprBase: OptExprBase
    {
        public string res;

        public void EnsureStrResult()
        {
            if (string.IsNullOrEmpty(res))
                res = "";
        }
        public OptSExprBase()
        {
            EnsureStrResult();
        }
        public override object GetRes()
        {
            return res;
        }
        public override Type GetResType()
        {
            return typeof(string);
        }
        static OptSExprBase()
        {
        }
    }

    public class SubExprVisitor
    {
        public System.Action<IOptExpr> Action;

        public void InitializeVisitor()
        {
        }
        public SubExprVisitor(System.Action<IOptExpr> _p)
        {
            InitializeVisitor();
            this.Action = _p;
        }
        public IOptExpr Visit(IOptExpr e)
        {
            this.Action.Invoke(e);
            return e;
        }
        protected internal SubExprVisitor()
        {
            InitializeVisitor();
        }
        static SubExprVisitor()
        {
        }
    }

    public class VarFixer
    {
        public double[] Numbers;
        public string[] Strings;
        public object[] Objects;
        public string[] NumNames;
        public string[] StrNames;
        public string[] ObjNames;

        public void InitializeFixer()
        {
        }
        public VarFixer(double[] _sn, string[] _ss, object[] _so, string[] _nn, string[] _ns, string[] _no)
        {
            InitializeFixer();
            this.Numbers = _sn;
            this.Strings = _ss;
            this.Objects = _so;
            this.NumNames = _nn;
            this.StrNames = _ns;
            this.ObjNames = _no;
        }
        public IOptExpr FixSubExpr(IOptExpr e)
        {
            return e.FixVarExprs(Numbers, Strings, Objects, NumNames, StrNames, ObjNames);
        }
        protected internal VarFixer()
        {
            InitializeFixer();
        }
        static VarFixer()
        {
        }
    }

    public class VarUnfixer
    {
        public string[] NumNames;
        public string[] StrNames;
        public string[] ObjNames;

        public void InitializeUnfixer()
        {
        }
        public VarUnfixer(string[] _nn, string[] _ns, string[] _no)
        {
            InitializeUnfixer();
            this.NumNames = _nn;
            this.StrNames = _ns;
            this.ObjNames = _no;
        }
        public IOptExpr UnfixSubExpr(IOptExpr e)
        {
            return e.UnFixVarExprs(NumNames, StrNames, ObjNames);
        }
        protected internal VarUnfixer()
        {
            InitializeUnfixer();
        }
        static VarUnfixer()
        {
        }
    }

    public class FinalVarFixer
    {
        public double[] Numbers;
        public string[] Strings;
        public object[] Objects;
        public string[] NumNames;
        public string[] StrNames;
        public string[] ObjNames;

        public void InitializeFinalFixer()
        {
        }
        public FinalVarFixer(double[] _sn, string[] _ss, object[] _so, string[] _nn, string[] _ns, string[] _no)
        {
            InitializeFinalFixer();
            this.Numbers = _sn;
            this.Strings = _ss;
            this.Objects = _so;
            this.NumNames = _nn;
            this.StrNames = _ns;
            this.ObjNames = _no;
        }
        public IOptExpr FinalFixSubExpr(IOptExpr e)
        {
            return e.FinalFixVarExprs(Numbers, Strings, Objects, NumNames, StrNames, ObjNames);
        }
        protected internal FinalVarFixer()
        {
            InitializeFinalFixer();
        }
        static FinalVarFixer()
        {
        }
    }

    public class VarReplacer
    {
        public string VarName;
        public OptExprBase Replacement;

        public void EnsureVarName()
        {
            if (string.IsNullOrEmpty(VarName))
                VarName = "";
        }
        public VarReplacer(string _vn, OptExprBase _oe)
        {
            EnsureVarName();
            this.VarName = _vn;
            this.Replacement = _oe;
        }
        public IOptExpr ReplaceSubExpr(IOptExpr e)
        {
            return e.ReplaceVar(VarName, Replacement);
        }
        protected internal VarReplacer()
        {
            EnsureVarName();
        }
        static VarReplacer()
        {
        }
    }

    public class TypeDeducer
    {
        public HashSet<string> AllNumNames;
        public HashSet<string> AllStrNames;
        public HashSet<string> AllObjNames;
        public HashSet<string> GlobalNumNames;
        public HashSet<string> GlobalStrNames;
        public HashSet<string> GlobalObjNames;
        public HashSet<string> LocalNumNames;
        public HashSet<string> LocalStrNames;
        public HashSet<string> LocalObjNames;

        public void InitializeDeducer()
        {
        }
        public TypeDeducer(HashSet<string> _anvn, HashSet<string> _asvn, HashSet<string> _aovn, HashSet<string> _gnvn, HashSet<string> _gsvn, HashSet<string> _govn, HashSet<string> _lnvn, HashSet<string> _lsvn, HashSet<string> _lovn)
        {
            InitializeDeducer();
            this.AllNumNames = _anvn;
            this.AllStrNames = _asvn;
            this.AllObjNames = _aovn;
            this.GlobalNumNames = _gnvn;
            this.GlobalStrNames = _gsvn;
            this.GlobalObjNames = _govn;
            this.LocalNumNames = _lnvn;
            this.LocalStrNames = _lsvn;
            this.LocalObjNames = _lovn;
        }
        public void DeduceSubExpr(IOptExpr e)
        {
            e.DeduseVarsTypes(AllNumNames, AllStrNames, AllObjNames, GlobalNumNames, GlobalStrNames, GlobalObjNames, LocalNumNames, LocalStrNames, LocalObjNames, true, true);
        }
        protected internal TypeDeducer()
        {
            InitializeDeducer();
        }
        static TypeDeducer()
        {
        }
    }

    public abstract class OptOExprBase: OptExprBase
    {
        public object res;

        public void InitializeObjResult()
        {
        }
        public OptOExprBase()
        {
            InitializeObjResult();
        }
        public override object GetRes()
        {
            return res;
        }
        public override Type GetResType()
        {
            return typeof(object);
        }
        static OptOExprBase()
        {
        }
    }
}
