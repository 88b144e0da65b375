/*
 * Serves the embedded UI to the hosting web view. It loads every manifest resource of the UI
 * assembly into a byte cache, then maps request URLs from the local and file schemes onto those
 * resource names, or reads files from disk for the local-file scheme. LoadEmbeddedResources must
 * run before GetResourceStreamForUri, HtmlStartPage or LoadingPageHtml, which throw while the
 * cache is empty. The class also publishes a focus event to the message hub and logs resource
 * handler errors.
 */
using System.IO;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.TinyMessages;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;

namespace Velnelor.Desktop.Core.UI
{
    public class UIFacade : IUIFacade
    {
        /// <summary>
        /// Static, so the cache is filled once per process and shared by every instance; values are
        /// raw resource bytes keyed by manifest name.
        /// </summary>
        private static readonly Dictionary<string, byte[]> StaticResources = new();

        public static string LocalSchemeProtocol => "local";
        public static string ServiceProtocol => "service";
        /// <summary>
        /// Scheme that GetBytesForLocalFileUri accepts and GetEmbeddedResourceName strips,
        /// "localfile" on Mac and "file" elsewhere; both read it on each call, and it has a public
        /// setter.
        /// </summary>
        public static string LocalFileProtocol { get; set; } = PlatformDetector.RunningPlatform() == PlatformTypes.Mac ? "localfile" : "file";

        readonly IJavascriptAdaptor _javascriptAdaptor;
        readonly IMessageHub _hub;
        readonly IFileSystemWrapper _fileSystemWrapper;
        readonly ILogger _log = VelnelorDesktopLogger.GetALog<UIFacade>();
        readonly Object _lockResources = new();

        public UIFacade(IJavascriptAdaptor javascriptAdaptor, IMessageHub hub, IFileSystemWrapper fileSystemWrapper)
        {
            _javascriptAdaptor = javascriptAdaptor;
            _hub = hub;
            _fileSystemWrapper = fileSystemWrapper;
        }

        public IJavascriptAdaptor JavascriptAdapter => _javascriptAdaptor;
        public string HtmlStartPage
        {
            get
            {
                // "index.html" resolves to the index resource directly under the app folder of the
                // assembly.
                using var reader = new StreamReader(GetResourceStreamForUri("index.html"));
                return reader.ReadToEnd();
            }
        }

        public string LoadingPageHtml
        {
            get
            {
                using var reader = new StreamReader(GetResourceStreamForUri("loading.html"));

                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Suffixes are tested in this order and an empty string is returned when none match. After
        /// .js and .css no dot is required, so "a.shtml" also gives text/html, while "app.js?v=1"
        /// ends in "1" and gives an empty string.
        /// </summary>
        public static string GetMimeType(string url)
        {
            var mimeType = string.Empty;

            if (url.EndsWith(".js"))
            {
                mimeType = "application/javascript";
            }
            else if (url.EndsWith(".css"))
            {
                mimeType = "text/css";
            }
            else if (url.EndsWith("html"))
            {
                mimeType = "text/html";
            }
            else if (url.EndsWith("gif"))
            {
                mimeType = "image/gif";
            }
            else if (url.EndsWith("jpg"))
            {
                mimeType = "image/jpeg";
            }
            else if (url.EndsWith("png"))
            {
                mimeType = "image/png";
            }
            else if (url.EndsWith("svg"))
            {
                mimeType = "image/svg+xml";
            }
            else if (url.EndsWith("woff"))
            {
                mimeType = "application/font-woff";
            }

            return mimeType;
        }

        public void ApplicationFocused()
        {
            _hub.Publish(new ApplicationFocusedEvent());
        }

        public void LoadEmbeddedResources()
        {
            // The purpose of making this method blocking, we don't want UI to try and server requests before this is finished, we need to load up all resources before UI is ready.
            if (StaticResourcesCount() > 0)
            {
                // Already loaded
                return;
            }

            // Resource names in this assembly start with the same prefix that
            // GetEmbeddedResourceName builds, which is what lets lookups find them.
            var coreAssembly = System.Reflection.Assembly.Load("Velnelor.Desktop.Core.UI");
            var resourceNames = coreAssembly.GetManifestResourceNames();

            _log.LogInformation("Found " + resourceNames.Count() + " resources");

            foreach (var resourceName in resourceNames)
            {
                using var stream = coreAssembly.GetManifestResourceStream(resourceName);
                byte[] bytes;
                using (var memoryStream = new MemoryStream())
                {
                    // Each stream is copied fully into memory, so later requests are served
                    // without reading the assembly again.
                    stream.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();
                }

                _log.LogDebug("Adding:" + resourceName);
                // Dictionary.Add throws on a duplicate name; the early return above keeps a repeat
                // call from reaching it.
                StaticResourcesAdd(resourceName, bytes);
            }
        }

        /// <summary>
        /// Returns null when the file is missing and throws FormatException when the URL is empty,
        /// has the wrong scheme or does not name an absolute path.
        /// </summary>
        public byte[] GetBytesForLocalFileUri(string url)
        {
            // The path after the scheme is escaped as one data string, the form the view models
            // and the presenter write, so "localfile://%2Fa%2Fb%20c.png" names the file "/a/b c.png".
            var localFilePath = !string.IsNullOrEmpty(url) && url.StartsWith(LocalFileProtocol + "://")
                ? Uri.UnescapeDataString(url.Substring(LocalFileProtocol.Length + 3))
                : null;
            if (string.IsNullOrEmpty(localFilePath) || !Path.IsPathRooted(localFilePath))
            {
                throw new FormatException("Local File Path '" + url + "' invalid format");
            }

            if (!_fileSystemWrapper.FileExists(localFilePath))
            {
                return null;
            }

            // Reads the whole file on each call; unlike embedded resources, nothing is cached.
            return _fileSystemWrapper.ReadAllBytes(localFilePath);
        }

        public Stream GetResourceStreamForUri(string url)
        {
            // Enforces the call order, because the cache stays empty until LoadEmbeddedResources
            // has run.
            if (StaticResourcesCount() == 0)
            {
                throw new ArgumentNullException("No resources loaded, try calling LoadEmbeddedResources first before loading resource " + url);
            }

            var resourceName = GetEmbeddedResourceName(url);
            _log.Trace("Get converted name " + resourceName + " for " + url);

            // Might contain path info, e.g "?type=document" so lets get rid so 'File Not Found' error goes away below
            if (resourceName.Contains("?"))
            {
                resourceName = resourceName.Substring(0, resourceName.IndexOf('?'));
            }

            if (resourceName.Contains("#"))
            {
                // Fragments are cut after the query, so "index.html#/home" still resolves to the
                // index page resource.
                resourceName = resourceName.Substring(0, resourceName.IndexOf('#'));
            }

            if (!StaticResourcesContainsKey(resourceName))
            {
                _log.LogWarning("Cannot find resouce for url " + url);

                // A missing resource returns null after the warning, so callers must check the
                // result.
                return null;
            }
            // The stream wraps the cached array, so each caller gets its own position over the
            // same bytes.
            return new MemoryStream(StaticResourcesGetFor(resourceName));

        }

        public  void  LogResourceHandlerException(string message)
        {
            _log.LogError(message);
        }

        #region resource implementation
        /// <summary>
        /// Each helper in this region wraps a single dictionary call in _lockResources.
        /// </summary>
        private int StaticResourcesCount()
        {
            lock (_lockResources)
            {
                return StaticResources.Count();
            }
            
        }
        private void StaticResourcesAdd(string embeddedResourceName, byte[] bytes)
        {
            lock (_lockResources)
            {
                StaticResources.Add(embeddedResourceName, bytes);
            }
         
        }

        private byte[] StaticResourcesGetFor(string convertedName)
        {
            lock (_lockResources)
            {
                // The indexer throws for an unknown name; GetResourceStreamForUri checks
                // ContainsKey first.
                return StaticResources[convertedName];
            }
           
        }

        private bool StaticResourcesContainsKey(string convertedName)
        {
            lock (_lockResources)
            {
                return  StaticResources.ContainsKey(convertedName);
            }
          
        }

        private string GetEmbeddedResourceName(string url)
        {
            // Remove optional '/' at the beginning or end
            url = url.Trim('/');

            // Collapses dot runs so "a...b" and "a..b" both become "a.b".
            url = url.Replace("...", ".");
            url = url.Replace("..", ".");

            // Convert /app/assets/velnelor-loader.js  --> Velnelor.Desktop.Core.UI.app.assets.velnelor-loader.js

            var convertedName = url.Replace(LocalFileProtocol + ":", string.Empty);
            // Removes the local scheme name only when it is the scheme at the start of the text.
            convertedName = convertedName.StartsWith(LocalSchemeProtocol + ":") ? convertedName.Substring(LocalSchemeProtocol.Length) : convertedName;
            convertedName = convertedName.Replace("://", string.Empty);

            // Single and doubled forward and back slashes all become dots, so "app/assets/x.js"
            // becomes "app.assets.x.js" after the prefix, and a doubled dot left over is
            // collapsed.
            var rtn = "Velnelor.Desktop.Core.UI.app." + convertedName.Replace("//", ".").Replace("/", ".").Replace("\\\\", ".").Replace("\\", ".").Replace("..", ".");

            // A path that already starts with app gets that segment twice, as in the prefix
            // followed by "app.app.assets.x.js", and this replace keeps one.
            return rtn.Replace(".app.app", ".app");
            
        }
        #endregion
    }
}
