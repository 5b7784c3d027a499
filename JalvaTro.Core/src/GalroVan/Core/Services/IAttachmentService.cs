/*
 * Declares media capture and selection: taking or picking photos and videos and selecting files,
 * each yielding an AttachmentInfo, with default file names for new photos and videos.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace GalroVan.Core.Services
{
    public interface IAttachmentService
    {
        Task<AttachmentInfo> TakePhoto(string fileName = "BuildaryPhoto.jpg", StoreCameraMediaOptions options = null);

        Task<AttachmentInfo> PickPhoto(PickMediaOptions options = null);

        Task<AttachmentInfo> TakeVideo(string fileName = "BuildaryVideo.mp4");

        Task<AttachmentInfo> PickVideo();

        Task<AttachmentInfo> SelectFile(IList<string> filesBlackList = null);
    }
}
