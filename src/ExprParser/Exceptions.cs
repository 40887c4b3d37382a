using System;
using System.Collections.Generic;
namespace ExprParser
{
    /// <summary>
    /// Базовое для ошибок разбора текста выражения
    /// </summary>
    public abstract class ExprParsingException: Exception
    {
        public string ExprText;
        public Dictionary<string, object> ExtraInfo;

        public ExprParsingException(string ExprText, string text, params KeyValuePair<string, object>[] d)
            :
            base($"Parsing exception in [> {ExprText} <]: {text}")
        {
            InitializeExtraInfo();
            this.ExprText = ExprText;
            foreach (var kvp in d)
                ExtraInfo.Add(kvp.Key, kvp.Value);
        }
        protected internal ExprParsingException()
        {
            InitializeExtraInfo();
        }
        public void InitializeExtraInfo()
        {
            ExtraInfo = new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Базовое для внутренних ошибок
    /// </summary>
    public abstract class InnerException: Exception
    {
        public object Sender;
        public Dictionary<string, object> ExtraInfo;

        public InnerException(object Sender, string text, params KeyValuePair<string, object>[] d)
            :
            base($"Inner exception in [> {Sender} <]: {text}")
        {
            InitializeExtraInfo();
            this.Sender = Sender;
            foreach (var kvp in d)
                ExtraInfo.Add(kvp.Key, kvp.Value);
        }
        protected internal InnerException()
        {
            InitializeExtraInfo();
        }
        public void InitializeExtraInfo()
        {
            ExtraInfo = new Dictionary<string, object>();
        }
    }

    public class ReadingOutOfRangeException: ExprParsingException
    {
        public ReadingOutOfRangeException(string text, int pos)
            : base(text, $"Reading past the end at {pos}", new KeyValuePair<string, object>("pos", pos)) { }
    }

    public class InvalidCharException: ExprParsingException
    {
        public InvalidCharException(string text, int pos)
            : base(text, $"Invalid character at {pos}", new KeyValuePair<string, object>("pos", pos)) { }
    }

    public class ConflictingExprTypesException: ExprCompilingException
    {
        public ConflictingExprTypesException(Type t1, Type t2)
            : base(null, $"Conflicting types {t1} and {t2}", new KeyValuePair<string, object>("t1", t1), new KeyValuePair<string, object>("t2", t2)) { }
    }

    public class UnexpectedNegativePow: InnerException
    {
        public UnexpectedNegativePow(PowExpr Sender)
            : base(Sender, "Power with negative operands") { }
    }

    public class UnexpectedExprTypeException: InnerException
    {
        public UnexpectedExprTypeException(Expr Sender, Type t)
            : base(Sender, $"Unexpected expression type {t}", new KeyValuePair<string, object>("t", t)) { }
    }

    public class SaveNotImplementedException: InnerException
    {
        public SaveNotImplementedException(OptExprBase Sender)
            : base(Sender, $"Save is not implemented for {Sender.GetType()}") { }
    }
}
