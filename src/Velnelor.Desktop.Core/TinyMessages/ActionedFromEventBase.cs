/*
 * Base for bus messages that record where an action came from, parsing the given text into a
 * FileEventActionedFrom value.
 */
using System;
using Velnelor.Desktop.Common;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public abstract class ActionedFromEventBase : ITinyMessage
    {
        protected ActionedFromEventBase(string actionedFrom)
        {
            FileEventActionedFrom parsedEnum;
            // When the text does not parse, including null, ActionedFrom keeps its default enum
            // value and no exception is thrown.
            if (Enum.TryParse(actionedFrom, out parsedEnum))
            {
                ActionedFrom = parsedEnum;
            }
        }

        public object Sender { get; private set; }
        public FileEventActionedFrom ActionedFrom { get; private set; }
    }
}
