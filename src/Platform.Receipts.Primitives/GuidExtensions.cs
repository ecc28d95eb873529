/*
 * Builds a Guid from 16 big-endian-ordered bytes by reversing the leading 4-byte field and both
 * 2-byte fields into Guid(byte[]) order. The caller's array is modified in place.
 */
namespace Platform.Receipts.Primitives;

public static class GuidExtensions
{
    public static Guid FromByteArray(byte[] array)
    {
        if (array.Length != 16)
            throw new ArgumentOutOfRangeException(nameof(array));

        var temp = array[3]; array[3] = array[0]; array[0] = temp;
        temp = array[2]; array[2] = array[1]; array[1] = temp;

        temp = array[5]; array[5] = array[4]; array[4] = temp;
        temp = array[7]; array[7] = array[6]; array[6] = temp;

        return new Guid(array);
    }
}
