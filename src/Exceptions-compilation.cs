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
        /// <summary>
        /// Every message starts with "Precompiling error in block" and the sender's text, so a null
        /// sender leaves that slot empty. Each pair in d is copied into ExtraInfo, and
        /// Dictionary.Add throws on a repeated key, so callers must pass distinct keys.
        /// </summary>
        public FileCompilingException(object Sender, string text, params KeyValuePair<string, object>[] d) : base($"Precompiling error in block {Sender}: "+text)
        {
            // Sender keeps the object only when it is a StmBlock. A Script, ScriptFileNamePos or
            // IScript passed by the subclasses below still shows in the message but leaves this
            // field null.
            this.Sender = Sender as StmBlock;
            foreach (var kvp in d)
                ExtraInfo.Add(kvp.Key, kvp.Value);
        }
        /// <summary>
        /// Leaves Sender null, ExtraInfo empty and the message at the Exception default.
        /// </summary>
        protected internal FileCompilingException() { }
    }

    /// <summary>
    /// Случай, когда произошла попытка использить несуществующую директиву
    /// </summary>
    public class UndefinedDirectiveNameException : FileCompilingException
    {
        protected internal UndefinedDirectiveNameException() { }
        /// <summary>
        /// The whole directive text, including anything after '=', is stored under "text".
        /// </summary>
        public UndefinedDirectiveNameException(StmBlock sb, string text) : base(sb, $"undefined directive {text}", new KeyValuePair<string, object>("text", text)) { }
    }

    /// <summary>
    /// Случай, когда произошла попытка использовать несуществующую операцию
    /// </summary>
    public class UndefinedOperNameException : FileCompilingException
    {
        protected internal UndefinedOperNameException() { }
        public UndefinedOperNameException(StmBlock sb, string name) : base(sb, $"undefined operation {name}", new KeyValuePair<string, object>("name", name)) { }
    }

    /// <summary>
    /// При выполнении директивы !fref был найден файл, которого быть не может
    /// </summary>
    public class RefFileNotFound : FileCompilingException
    {
        protected internal RefFileNotFound() { }
        public RefFileNotFound(object Sender, string fname) : base(Sender, $"file {fname} not found", new KeyValuePair<string, object>("fname", fname)) { }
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
        /// <summary>
        /// max_recursion is the limit that was exceeded, not the depth actually reached.
        /// </summary>
        public RecursionTooBig(Script scr, int max_recursion) : base(scr, $"recursion deeper than {max_recursion}", new KeyValuePair<string, object>("max_recursion", max_recursion)) { }
    }

    /// <summary>
    /// Количество параметров, которое передается с операцию, меньше указанного в описании операции
    /// </summary>
    public class InsufficientOperParamCount : FileCompilingException
    {
        protected internal InsufficientOperParamCount() { }
        /// <summary>
        /// par[0] is the operation name and is counted in par.Length. The whole array is kept under
        /// "par".
        /// </summary>
        public InsufficientOperParamCount(Script scr, int count, string[] par) : base(scr, $"{par[0]} needs {count} parameters, got {par.Length}", new KeyValuePair<string, object>("count", count), new KeyValuePair<string, object>("par", par)) { }
    }

    /// <summary>
    /// Передаваемые с операции sleep значения не являются неотрицательными целыми числами
    /// </summary>
    public class InvalidSleepLengthException : FileCompilingException
    {
        protected internal InvalidSleepLengthException() { }
        public InvalidSleepLengthException(Script scr, int l) : base(scr, $"invalid sleep length {l}", new KeyValuePair<string, object>("l", l)) { }
    }

    /// <summary>
    /// Аргумент в операции является денотатом некого символа, однако ему не соответствует не одна кнопка
    /// </summary>
    public class InvalidKeyCodeException : FileCompilingException
    {
        protected internal InvalidKeyCodeException() { }
        public InvalidKeyCodeException(Script scr, int kk) : base(scr, $"invalid key code {kk}", new KeyValuePair<string, object>("kk", kk)) { }
    }

    /// <summary>
    /// Аргумент в операции перемещения или работы с щелчками мыши является денотатом некого символа, однако ему не соответствует не одна кнопка мыши
    /// </summary>
    public class InvalidMouseKeyCodeException : FileCompilingException
    {
        protected internal InvalidMouseKeyCodeException() { }
        public InvalidMouseKeyCodeException(Script scr, int kk) : base(scr, $"invalid mouse button code {kk}", new KeyValuePair<string, object>("kk", kk)) { }
    }

    /// <summary>
    /// В выографе процедуры обнаружен компонент вычисления (вида def, используемый только для агрумета оператора output) с недопустимым именем
    /// </summary>
    public class InvalidCompNameException : FileCompilingException
    {
        protected internal InvalidCompNameException() { }
        public InvalidCompNameException(Script scr, string name) : base(scr, $"invalid comparison {name}", new KeyValuePair<string, object>("name", name)) { }
    }   
    
    /// <summary>
    /// Директива !startpos должна быть указана ровно один в каждой процедуре (а так же ровно одну раз указана ее глобальная версия), и должна находиться в первой строке
    /// </summary>
    public class InvalidUseStartPosException : FileCompilingException
    {
        protected internal InvalidUseStartPosException() { }
        public InvalidUseStartPosException(Script scr) : base(scr, "!StartPos must be the first line of a labeled block") { }
    }   
    
    /// <summary>
    /// Директива !fref принимает в качестве аргумента константу, и возможна лишь при первой компиляции. Данное исключение означает, что одно из этих усдовий не выполнено и одно из имен файлов должно быть указано явно.
    /// </summary>
    public class DrctFRefNotConstException : FileCompilingException
    {
        protected internal DrctFRefNotConstException() { }
        /// <summary>
        /// No block is known here, so the sender is null and Sender stays null. The unrecognised
        /// expression is kept under "oe".
        /// </summary>
        public DrctFRefNotConstException(string text, ExprParser.OptExprBase oe) : base(null, $"!FRef needs a constant, got {text}", new KeyValuePair<string, object>("oe", oe)) { }
    }
    
    /// <summary>
    /// Имя метки должно быть уникальным
    /// </summary>
    public class DuplicateLabelNameException : FileCompilingException
    {
        protected internal DuplicateLabelNameException() { }
        public DuplicateLabelNameException(object Sender, string name) : base(Sender, $"duplicate label {name}", new KeyValuePair<string, object>("name", name)) { }
    }
    
    /// <summary>
    /// Всегда должен существовать блок с именем @main || !fref+main
    /// </summary>
    public class EntryPointNotFoundException : FileCompilingException
    {
        protected internal EntryPointNotFoundException() { }
        public EntryPointNotFoundException(object Sender) : base(Sender, "entry point not found") { }
    }   
    
    /// <summary>
    /// Процедура может загружать материал лишь с начальной позиции @main
    /// </summary>
    public class CanOnlyStartFromStartPosException : FileCompilingException
    {
        protected internal CanOnlyStartFromStartPosException() { }
        public CanOnlyStartFromStartPosException(object Sender) : base(Sender, "the script can only start from a !StartPos block") { }
    }
    
    /// <summary>
    /// Операции jump, jumpIf, call и callIf должны ссылаться на метку @[имя метки]
    /// </summary>
    public class LabelNotFoundException : FileCompilingException
    {
        protected internal LabelNotFoundException() { }
        public LabelNotFoundException(object Sender, string name) : base(Sender, $"label {name} not found", new KeyValuePair<string, object>("name", name)) { }
    }

    /// <summary>
    /// Значение не может быть приведено к нужному типу
    /// </summary>
    public class CannotBeConvertedException : FileCompilingException
    {
        /// <summary>
        /// Only the value goes into ExtraInfo; the target type name appears only in the message.
        /// </summary>
        public CannotBeConvertedException(ScriptFileNamePos snf, object obj, string to) : base(snf, $"{obj} cannot be converted to {to}", new KeyValuePair<string, object>("obj", obj)) { }
    }

    /// <summary>
    /// Файл скрипта не может быть прочитан
    /// </summary>
    public class ScriptFileCannotBeReadException : FileCompilingException
    {
        /// <summary>
        /// The inner exception is kept under "ex" and only its Message enters the text. The file
        /// name is not stored separately.
        /// </summary>
        public ScriptFileCannotBeReadException(IScript scr, string fname, Exception ex) : base(scr, $"file {fname} cannot be read: {ex.Message}", new KeyValuePair<string, object>("ex", ex)) { }
    }

    /// <summary>
    /// Конструкция не того типа, который нужен
    /// </summary>
    public class InvalidStmTypeException : FileCompilingException
    {
        /// <summary>
        /// Only stm goes into ExtraInfo; name and t appear only in the message.
        /// </summary>
        public InvalidStmTypeException(Script scr, string name, StmBase stm, Type t) : base(scr, $"{name} {stm} is not of type {t}", new KeyValuePair<string, object>("stm", stm)) { }
    }
}
