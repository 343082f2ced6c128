/*
 * Exposes Editor's RunCommand method, found by reflection whether it is public or not, as a
 * compiled delegate so callers can run AutoCAD commands through an Editor extension method.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.EditorInput
{
    public static class EditorInputExtensionMethods
    {
        /// <summary>
        /// Built once, when the class is first initialized, so reflection and compilation are not
        /// repeated on each call.
        /// </summary>
        public static readonly Func<Editor, object[], PromptStatus> RunCommand = GenerateRunCommand();

        public static PromptStatus Command(this Editor editor, params object[] args)
        {
            if (editor == null) {
                throw new ArgumentNullException("editor");
            }

            return RunCommand(editor, args);
        }

        /// <summary>
        /// Builds the expression tree (instance, args) =&gt; instance.RunCommand(args) and compiles
        /// it, with the whole args array passed as one object[] argument.
        /// </summary>
        public static Func<Editor, object[], PromptStatus> GenerateRunCommand()
        {
            MethodInfo method = typeof(Editor).GetMethod("RunCommand", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            ParameterExpression paramObject = Expression.Parameter(typeof(Editor), "instance");
            ParameterExpression paramArgs = Expression.Parameter(typeof(object[]), "args");
            
            MethodCallExpression methodCall = Expression.Call(paramObject, method, paramArgs);
            Expression<Func<Editor, object[], PromptStatus>> lambda = Expression.Lambda<Func<Editor, object[], PromptStatus>>(methodCall, paramObject, paramArgs);

            return lambda.Compile();
        }
    }
}
