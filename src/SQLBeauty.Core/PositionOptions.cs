/*
 * Two enums offering Trailing or Leading placement, one for commas and one for AND/OR.
 */
namespace SQLBeauty.Core
{
    public enum CommaPosition { Trailing, Leading }
    public enum AndOrPosition { Trailing, Leading }
}
