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
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип выражения-компонента выходит за пределы диапазона
    /// </summary>
    public class InvalidComprTException : ExprParser.LoadException
    {
        protected internal InvalidComprTException() { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип входного параметра выходит за пределы диапазона
    /// </summary>
    public class InvalidInpTException : ExprParser.LoadException
    {
        protected internal InvalidInpTException() { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип ссылки блока выходит за пределы диапазона
    /// </summary>
    public class InvalidBlRefTException : ExprParser.LoadException
    {
        protected internal InvalidBlRefTException() { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип блока выходит за пределы диапазона
    /// </summary>
    public class InvalidStmTException : ExprParser.LoadException
    {
        protected internal InvalidStmTException() { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип операции выходит за пределы диапазона
    /// </summary>
    public class InvalidOperTException : ExprParser.LoadException
    {
        protected internal InvalidOperTException() { }
    }

    /// <summary>
    /// Ошибка при загрузке Стм файла, когда тип директивы выходит за пределы диапазона
    /// </summary>
    public class InvalidDrctTException : ExprParser.LoadException
    {
        protected internal InvalidDrctTException() { }
    }
}
