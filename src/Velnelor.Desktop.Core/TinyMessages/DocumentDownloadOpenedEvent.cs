/*
 * Bus message describing a downloaded document that was opened: its name, size, extension, web and
 * self links, and flags for read-only mode, an earlier download and a switch to read-only or to
 * edit.
 */
using System;
using Velnelor.Desktop.Common.Model;
using TinyMessenger;

namespace Velnelor.Desktop.Core.TinyMessages
{
    public class DocumentDownloadOpenedEvent : ITinyMessage
    {
        /// <summary>
        /// Each argument maps onto one property; extension becomes FileExtension and fileSelfLink
        /// becomes FileSelfLink.
        /// </summary>
        public DocumentDownloadOpenedEvent(string fileName, bool readOnly, long fileSize, string extension, bool alreadyDownloaded, bool changedToReadOnly, bool changedToEdit, Uri webLink, Uri fileSelfLink )
        {
            FileName = fileName;
            ReadOnly = readOnly;
            FileSize = fileSize;
            FileExtension = extension;
            AlreadyDownloaded = alreadyDownloaded;
            ChangedToReadOnly = changedToReadOnly;
            ChangedToEdit = changedToEdit;
            WebLink = webLink;
            FileSelfLink = fileSelfLink;

        }
        public long FileSize { get; set; }

        public string FileExtension { get; set; }

        public bool AlreadyDownloaded { get; set; }

        public bool ChangedToReadOnly { get; set; }

        public bool ChangedToEdit { get; set; }

        public Uri WebLink { get; set; }

        public Uri FileSelfLink { get; set; }

        public string FileName { get; set; }
        public bool ReadOnly { get; set; }
        public object Sender { get; private set; }
    }
}
