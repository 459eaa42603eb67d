/*
 * String-array counterpart of BitAssistant.SubArray: copies count elements from offset into a new
 * array, or every remaining element when count is omitted.
 */
namespace VALMEBEX
{
    public class StringAssistant
    {
        public static string[] SubArray(string[] array, int offset)
        {
            return SubArray(array, offset, array.Length - offset);
        }

        public static string[] SubArray(string[] array, int offset, int count)
        {
            string[] result = new string[count];

            for (int index = 0; index < count; index++)
            {
                result[index] = array[offset + index];
            }

            return result;
        }
    }
}
