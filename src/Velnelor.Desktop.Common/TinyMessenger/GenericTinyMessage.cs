namespace TinyMessenger
{
    /// <summary>
    /// A message that carries one value.
    /// </summary>
    public class GenericTinyMessage<TContent> : TinyMessageBase
    {
        public GenericTinyMessage(object sender, TContent content)
            : base(sender)
        {
            Content = content;
        }

        public TContent Content { get; }
    }
}
