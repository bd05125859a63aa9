using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Galberel.Tests
{
    /// <summary>Answers every message box on this thread with its first button (OK, or Yes) and keeps its text.</summary>
    public sealed class MessageBoxes : IDisposable
    {
        readonly Timer _timer = new Timer { Interval = 50 };

        public MessageBoxes()
        {
            _timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Texts.Add((string)Field<object>(form, "msgbox_text"));
                    Field<Button[]>(form, "buttons")[0].PerformClick();
                }
            };
            _timer.Start();
        }

        public List<string> Texts { get; } = new List<string>();

        public void Dispose()
        {
            _timer.Dispose();
        }

        /// <summary>A private field of a control or form, as its own code sees it.</summary>
        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(o);
            }
            throw new MissingFieldException(name);
        }
    }
}
