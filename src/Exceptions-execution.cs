using System.Collections.Generic;
using PABCSystem;
using PABCSystem_implementation______;
using ExprParser;

namespace StmParser
{
    /// <summary>
    /// Случай, когда выходной поток пребразования пустой и его распознование невозможно
    /// </summary>
    public class OutputStreamEmptyException : ExprParser.InnerException
    {
        protected internal OutputStreamEmptyException() { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип блока выходит за пределы диапазона
    /// </summary>
    public class InvalidStmBlIdException : ExprParser.LoadException
    {
        protected internal InvalidStmBlIdException() { }
        /// <summary>
        /// id is the block index read from the file and count is the number of blocks it had to
        /// fall within. Both are kept for diagnostics.
        /// </summary>
        public InvalidStmBlIdException(int id, int count) : base($"invalid block id {id} of {count}", new KeyValuePair<string, object>("id", id), new KeyValuePair<string, object>("count", count)) { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип выражения-компонента выходит за пределы диапазона
    /// </summary>
    public class InvalidComprTException : ExprParser.LoadException
    {
        protected internal InvalidComprTException() { }
        public InvalidComprTException(byte t) : base($"invalid comparison type {t}", new KeyValuePair<string, object>("t", t)) { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип входного параметра выходит за пределы диапазона
    /// </summary>
    public class InvalidInpTException : ExprParser.LoadException
    {
        protected internal InvalidInpTException() { }
        /// <summary>
        /// t is the tag byte read by InputSValue.Load, which accepts only 1 and 2.
        /// </summary>
        public InvalidInpTException(byte t) : base($"invalid input value type {t}", new KeyValuePair<string, object>("t", t)) { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип ссылки блока выходит за пределы диапазона
    /// </summary>
    public class InvalidBlRefTException : ExprParser.LoadException
    {
        protected internal InvalidBlRefTException() { }
        public InvalidBlRefTException(byte t) : base($"invalid block reference type {t}", new KeyValuePair<string, object>("t", t)) { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип блока выходит за пределы диапазона
    /// </summary>
    public class InvalidStmTException : ExprParser.LoadException
    {
        protected internal InvalidStmTException() { }
        public InvalidStmTException(byte t) : base($"invalid statement type {t}", new KeyValuePair<string, object>("t", t)) { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип операции выходит за пределы диапазона
    /// </summary>
    public class InvalidOperTException : ExprParser.LoadException
    {
        protected internal InvalidOperTException() { }
        /// <summary>
        /// t1 is the group byte and t2 the type byte read by OperStmBase.Load. t2 may carry the
        /// 0x80 flag of a converted operation.
        /// </summary>
        public InvalidOperTException(byte t1, byte t2) : base($"invalid operation type {t1}.{t2}", new KeyValuePair<string, object>("t1", t1), new KeyValuePair<string, object>("t2", t2)) { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип директивы выходит за пределы диапазона
    /// </summary>
    public class InvalidDrctTException : ExprParser.LoadException
    {
        protected internal InvalidDrctTException() { }
        /// <summary>
        /// t1 and t2 are the two bytes read by DrctStmBase.Load, where only group 1 is accepted.
        /// </summary>
        public InvalidDrctTException(byte t1, byte t2) : base($"invalid directive type {t1}.{t2}", new KeyValuePair<string, object>("t1", t1), new KeyValuePair<string, object>("t2", t2)) { }
    }
}
