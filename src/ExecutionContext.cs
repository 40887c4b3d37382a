using System.Collections.Generic;
using PABCSystem;
using PABCSystem_implementation______;
using ExprParser;

namespace StmParser
{
    /// <summary>
    /// Данная структура - определяет контекст выполнения - он определяет глобальные переменные, состояние выполнения, скрипта, выполняемый в данный момент блок
    /// </summary>
    public sealed class ExecutingContext
    {
        public Script Script;
        public StmBlock curr;
        public StmBlock next;

        /// <summary>
        /// SetVar keeps each name in at most one of these two dictionaries.
        /// </summary>
        public Dictionary<string, double> NumericVars = new Dictionary<string, double>();
        public Dictionary<string, string> StringVars = new Dictionary<string, string>();
        public Stack<StmBlock> CallStack = new Stack<StmBlock>();
        public int max_recursion;

        /// <summary>
        /// Задает значение либо текстовой, либо числовой переменной. Если значение не является ни числом, ни строкой, переменная удаляется из обоих наборов.
        /// </summary>
        public void SetVar(string vname, object val)
        {
            // Only a boxed double counts as numeric. An int or float value falls to the last
            // branch and deletes the variable.
            if (val is double)
            {
                StringVars.Remove(vname);
                NumericVars[vname] = (double)val;
            }
            else if (val is string)
            {
                NumericVars.Remove(vname);
                StringVars[vname] = val as string;
            }
            else
            {
                NumericVars.Remove(vname);
                StringVars.Remove(vname);
            }
        }

        /// <summary>
        /// Выполняет операу push стека вызовов. При этом, кроме помещения блока в стек вызовов, следит за количеством вызовов (а значит, и соотвертслтвенно глубиной рекурсии), не превышающих закрепленной в Script-e максимальной глубины рекурсии
        /// </summary>
        public void Push(StmBlock bl)
        {
            // The block is pushed before the check, so the stack holds max_recursion + 1 entries
            // when RecursionTooBig is thrown. With max_recursion 0 the very first push throws.
            CallStack.Push(bl);
            if (CallStack.Count > max_recursion)
                throw new RecursionTooBig(Script, max_recursion);
        }

        /// <summary>
        /// Выполнение операции pop стека вызовов. Является обёрткой над стандартным значением интерфейса Stack<StmBlock> - учитывается то, что стек может быть пустым
        /// </summary>
        public bool Pop(ref StmBlock bl)
        {
            // An empty stack is not an error: false with bl set to null means there is nothing
            // left to return to.
            var b = CallStack.Count > 0;
            if (b)
                bl = CallStack.Pop();
            else
                bl = null;
            return b;
        }

        /// <summary>
        /// Выполняет очередной этап, смещая на следующий текущий блок, или выбирает очередной блок из стека
        /// </summary>
        public bool ExecuteNext()
        {
            if (curr == null)
            {
                // A finished chain resumes the block saved on the stack. That block becomes curr
                // and runs on the next call, so this step executes nothing. Once the stack is
                // empty the result is false, which ends execution.
                return Pop(ref curr);
            }
            // next is read before Execute so the action can overwrite it; this is how a jump or
            // call redirects the flow.
            next = curr.next;
            // A block without an action simply passes on to next.
            curr.Execute?.Invoke(this);
            curr = next;
            return true;
        }

        /// <summary>
        /// Создает новый контекст выполнения, выполняет необходимость инициализации его полей для корректной работы остальих значений
        /// </summary>
        /// <param name="scr">Скрипт, для контекста выполнения которого создается данный объект</param>
        /// <param name="entry_point">Точка входа для контекста выполнения</param>
        /// <param name="max_recursion">Максимальная глубина рекурсии</param>
        public ExecutingContext(Script scr, StmBlock entry_point, int max_recursion)
        {
            this.Script = scr;
            curr = entry_point;
            this.max_recursion = max_recursion;
        }

        protected internal ExecutingContext() { }
    }
}
