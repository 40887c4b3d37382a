using System;
using System.Collections.Generic;
using PABCSystem;
using PABCSystem_implementation______;

namespace StmParser
{
    /// <summary>
    /// Базовое для случаев ошибок во время перекодирования и компиляции
    /// </summary>
    public abstract class FileCompilingException : Exception
    {
        /// <summary>
        /// Блок, в котором возникла ошибка
        /// </summary>
        public StmBlock Sender;
        /// <summary>
        /// Дополнительная информация для сохранения
        /// </summary>
        public Dictionary<string, object> ExtraInfo = new Dictionary<string, object>();
        public FileCompilingException(object Sender, string text, params KeyValuePair<string, object>[] d) : base($"Precompiling error in block {Sender}: "+text)
        {
            Source = Source;
        }
        protected internal FileCompilingException() { }
    }

    /// <summary>
    /// Случай, когда произошла попытка использить несуществующую директиву
    /// </summary>
    public class UndefinedDirectiveNameException : FileCompilingException
    {
        protected internal UndefinedDirectiveNameException() { }
    }

    /// <summary>
    /// Случай, когда произошла попытка использовать несуществующую операцию
    /// </summary>
    public class UndefinedOperNameException : FileCompilingException
    {
        protected internal UndefinedOperNameException() { }
    }

    /// <summary>
    /// При выполнении директивы !fref был найден файл, которого быть не может
    /// </summary>
    public class RefFileNotFound : FileCompilingException
    {
        protected internal RefFileNotFound() { }
    }

    /// <summary>
    /// Имя метки содержит недопустимые символы
    /// </summary>
    public class InvalidLabelCharactersException : FileCompilingException
    {
        protected internal InvalidLabelCharactersException() { }
    }

    /// <summary>
    /// При выполнении операции call, callIf или любой другой, приведшей к созданию дополнительного уровня в стеке блоков, была превышена допустимая его высота
    /// </summary>
    public class RecursionTooBig : FileCompilingException
    {
        protected internal RecursionTooBig() { }
    }

    /// <summary>
    /// Количество параметров, которое передается с операцию, меньше указанного в описании операции
    /// </summary>
    public class InsufficientOperParamCount : FileCompilingException
    {
        protected internal InsufficientOperParamCount() { }
    }

    /// <summary>
    /// Передаваемые с операции sleep значения не являются неотрицательными целыми числами
    /// </summary>
    public class InvalidSleepLengthException : FileCompilingException
    {
        protected internal InvalidSleepLengthException() { }
    }

    /// <summary>
    /// Аргумент в операции является денотатом некого символа, однако ему не соответствует не одна кнопка
    /// </summary>
    public class InvalidKeyCodeException : FileCompilingException
    {
        protected internal InvalidKeyCodeException() { }
    }

    /// <summary>
    /// Аргумент в операции перемещения или работы с щелчками мыши является денотатом некого символа, однако ему не соответствует не одна кнопка мыши
    /// </summary>
    public class InvalidMouseKeyCodeException : FileCompilingException
    {
        protected internal InvalidMouseKeyCodeException() { }
    }

    /// <summary>
    /// В выографе процедуры обнаружен компонент вычисления (вида def, используемый только для агрумета оператора output) с недопустимым именем
    /// </summary>
    public class InvalidCompNameException : FileCompilingException
    {
        protected internal InvalidCompNameException() { }
    }   
    
    /// <summary>
    /// Директива !startpos должна быть указана ровно один в каждой процедуре (а так же ровно одну раз указана ее глобальная версия), и должна находиться в первой строке
    /// </summary>
    public class InvalidUseStartPosException : FileCompilingException
    {
        protected internal InvalidUseStartPosException() { }
    }   
    
    /// <summary>
    /// Директива !fref принимает в качестве аргумента константу, и возможна лишь при первой компиляции. Данное исключение означает, что одно из этих усдовий не выполнено и одно из имен файлов должно быть указано явно.
    /// </summary>
    public class DrctFRefNotConstException : FileCompilingException
    {
        protected internal DrctFRefNotConstException() { }
    }
    
    /// <summary>
    /// Имя метки должно быть уникальным
    /// </summary>
    public class DuplicateLabelNameException : FileCompilingException
    {
        protected internal DuplicateLabelNameException() { }
    }
    
    /// <summary>
    /// Всегда должен существовать блок с именем @main || !fref+main
    /// </summary>
    public class EntryPointNotFoundException : FileCompilingException
    {
        protected internal EntryPointNotFoundException() { }
    }   
    
    /// <summary>
    /// Процедура может загружать материал лишь с начальной позиции @main
    /// </summary>
    public class CanOnlyStartFromStartPosException : FileCompilingException
    {
        protected internal CanOnlyStartFromStartPosException() { }
    }
    
    /// <summary>
    /// Операции jump, jumpIf, call и callIf должны ссылаться на метку @[имя метки]
    /// </summary>
    public class LabelNotFoundException : FileCompilingException
    {
        protected internal LabelNotFoundException() { }
    }
}
