/*
 * Wraps a command as display text, two optional shortcut key combinations and a pair of delegates,
 * all held in the XObject property store. Callers ask CanExecute and then call Execute, optionally
 * passing an argument that overrides CommandParam.
 */
using System;
using XLib;

namespace XLib
{
    //**********************************************************************************************

    public class AppCommand<T> : XObject
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Func<T, bool> CanExecuteAction { get => Get<Func<T, bool>>(); set => Set(value); }
        public Action<T> ExecuteAction { get => Get<Action<T>>(); set => Set(value); }
        public T CommandParam { get => Get<T>(); set => Set((object)value); }
        public XKeys ShortcutKeys { get => Get<XKeys>(); set => Set((object)value); }
        public XKeys ShortcutKeys2 { get => Get<XKeys>(); set => Set((object)value); }


        /// <summary>
        /// Returns the delegate's verdict for the argument, or true when no CanExecuteAction is set
        /// or when it throws (the exception is logged). A null argument, or one that is not a T,
        /// falls back to CommandParam, and the wrong type is also logged.
        /// </summary>
        public bool CanExecute(object param = null)
        {
            T param_converted = CommandParam;

            if (param != null)
            {
                if (param is T)
                {
                    param_converted = (T)param;
                }
                else
                {
                    XLog.Error("Wrong parameter type given to CanExecute(). Expected " +
                        typeof(T).Name + " but got " + param.GetType().Name);
                }
            }

            if (CanExecuteAction != null)
            {
                try
                {
                    return CanExecuteAction(param_converted);
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                }
            }
            return true;
        }
        /// <summary>
        /// Resolves the argument the same way as CanExecute, then runs ExecuteAction if one is set.
        /// Exceptions from the action are logged and not rethrown, so a failing action does not
        /// reach the caller.
        /// </summary>
        public void Execute(object param = null)
        {
            T param_converted = CommandParam;

            if (param != null)
            {
                if (param is T)
                {
                    param_converted = (T)param;
                }
                else
                {
                    XLog.Error("Wrong parameter type given to Execute(). Expected " +
                        typeof(T).Name + " but got " + param.GetType().Name);
                }
            }

            if (ExecuteAction != null)
            {
                try
                {
                    ExecuteAction(param_converted);
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                }
            }
        }
    }

    //***********************************************************************************************
}
