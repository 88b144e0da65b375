/*
 * Opens a decoded target string through the operating system shell when executed, and compares
 * actions by that string.
 */
using System;
using System.Diagnostics;

namespace Velnelor.Desktop.Core.UI.ClickActions
{
    public class OpenAction : ClickAction
    {
        public OpenAction(string actionParameter)
        {
            // Percent-escapes are decoded once here, so "a%20b" is stored and opened as "a b".
            ActionParameter = Uri.UnescapeDataString(actionParameter);
        }

        public string ActionParameter { get; set; }

        public static bool operator ==(OpenAction left, OpenAction right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(OpenAction left, OpenAction right)
        {
            return !Equals(left, right);
        }

        public override void Execute()
        {
            // UseShellExecute lets the shell pick the handler for the string, such as a browser
            // for a URL or the associated program for a file.
            Process.Start(new ProcessStartInfo(ActionParameter) {UseShellExecute = true});
        }

        public bool Equals(OpenAction other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other.ActionParameter, ActionParameter);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact type, so an instance of a subclass never equals an OpenAction.
            if (obj.GetType() != typeof(OpenAction))
            {
                return false;
            }
            return Equals((OpenAction)obj);
        }

        public override int GetHashCode()
        {
            // A null parameter hashes to 0, which keeps GetHashCode consistent with Equals.
            return ActionParameter == null ? 0 : ActionParameter.GetHashCode();
        }

        public override string ToString()
        {
            return $"Param: {ActionParameter}";
        }
    }
}
