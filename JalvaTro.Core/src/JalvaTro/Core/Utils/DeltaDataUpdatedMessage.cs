/*
 * Message published through the MvvmCross messenger to announce that data changed. WhichData names
 * what changed, for example the DataDeleted or DataInserted values. MessageContent can carry any
 * extra payload, and the two-argument constructor leaves it null.
 */
using MvvmCross.Plugin.Messenger;

namespace JalvaTro.Core.Utils
{
    public class DeltaDataUpdatedMessage : MvxMessage
    {
        public DeltaDataUpdatedMessage(object sender, string whichData) : base(sender)
        {
            WhichData = whichData;
        }

        public DeltaDataUpdatedMessage(object sender, string whichData, object content) : base(sender)
        {
            WhichData = whichData;
            MessageContent = content;
        }

        /// <summary>
        /// WhichData values published after entries were deleted or inserted.
        /// </summary>
        public const string DataDeleted = "DataDeleted";
        public const string DataInserted = "DataInserted";

        public string WhichData { get; private set; }
        public object MessageContent { get; private set; }
    }
}
