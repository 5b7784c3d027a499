/*
 * Declares date picker modes stored as a byte, with explicit values so their numbers stay fixed.
 */
namespace JalvaTro.Core.ViewModels
{
    public enum DatePickerParamsMode : byte
    {
        Select = 0,
        Copy = 1,
        CopyAll = 2
    }
}
