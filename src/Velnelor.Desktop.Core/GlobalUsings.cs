// Namespaces the presenters and UI event files use without importing them.
global using Microsoft.Extensions.Logging;
global using TinyMessenger;
global using Velnelor.Desktop.Common.Abstractions;
global using Velnelor.Desktop.Common.Logging;
global using Velnelor.Desktop.Common.Messaging;
global using Velnelor.Desktop.Core.Abstractions;
global using Velnelor.Desktop.Core.Abstractions.Common;
global using Velnelor.Desktop.Core.CommandProcessor;
global using Velnelor.Desktop.Core.TinyMessages;
global using Velnelor.Desktop.Core.TinyMessages.UIEvent;
global using Velnelor.Desktop.Core.UI.Dialogs;
global using Velnelor.Desktop.Core.UI.Presenters;
global using Velnelor.Desktop.Core.ViewModels;
global using Velnelor.Desktop.Data;
