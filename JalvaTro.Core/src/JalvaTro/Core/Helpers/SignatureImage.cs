/*
 * Declares one private method taking a name; its body is empty.
 */
using System;

namespace JalvaTro.Core.Helpers
{
    class SignatureImage
    {

        void ImageSign(String Name)
        {
        }
    }
}
