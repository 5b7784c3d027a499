/*
 * Offline model that adds a picture, held as a byte array, to BaseOfflineModel.
 */
using System;

namespace GalroVan.Data.Models.User
{
   public class UserInfoModel:BaseOfflineModel
    {
        public Byte[] Picture { get; set; }
    }
}
