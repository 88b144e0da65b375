/*
 * Message announcing a downloaded update, carrying its manifest (also exposed as Manifest) and the
 * local path of the package file.
 */
using TinyMessenger;

namespace Velnelor.Desktop.Core.AutoUpdate
{
	public class UpdateAvailableEvent : GenericTinyMessage<UpdateManifest>
	{
		public UpdateAvailableEvent(object sender, UpdateManifest content, string filePath) : base(sender, content)
		{
			Manifest = content;
			FilePath = filePath;
		}

		public UpdateManifest Manifest { get; private set; }
		public string FilePath { get; set; }
	}
}
