using PABCSystem;
using PABCSystem_implementation______;
using System.Runtime.CompilerServices;
using ExprParser;

namespace StmParser
{
    /// <summary>
    /// Выражение с контекстом. Получается только в результате работы идентификатора выражения.
    /// </summary>
    public sealed class ContextedExpr
    {
        /// <summary>
        /// Само выражение
        /// </summary>
        internal OptExprBase expr;
        /// <summary>
        /// Область контеста этого выражения. Является объединением областе контекста всех входящих в выражение простых выражений.
        /// </summary>
        internal SimpleFileContextArea context;
    }
}
