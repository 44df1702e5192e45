/*
 * Numeric error codes, 1 to 24 plus 255 for an internal error, each named for the failure it
 * reports.
 */
namespace Xap.Foundation
{
    public enum ErrorCode
    {
        /// <summary>
        /// Codes start at 1, so a default zero ErrorCode matches no named member.
        /// </summary>
        NO_HASH = 1,
        NO_PARAMETERS = 2,
        INVALID_VALUE = 3,
        VALUE_OUT_OF_RANGE = 4,
        WRONG_SEPARATOR = 5,
        INVALID_DATE = 6,
        INVALID_DESTINATION = 7,
        INVALID_CHANNEL_NUMBER = 8,
        INVALID_WORKING_DIRECTORY = 9,
        FILE_OR_DIRECTORY_NOT_FOUND = 10,
        FILE_DELETE_FAILED = 11,
        INVALID_FILENAME = 12,
        FILE_READ_LINE_FAILED = 13,
        FILE_WRITE_FAILED = 14,
        FAILED_TO_CREATE_DIRECTORY = 15,
        FAILED_TO_REMOVE_DIRECTORY = 16,
        INVALID_CHARACTER = 17,
        UNRECOGNISED_COMMAND = 18,
        COMMAND_TOO_LONG = 19,
        CMD_ERR_MODEM_OFF = 20,
        READ_CAL_FAILED = 21,
        REQUIRES_USB = 22,
        SCRIPT_IN_PROGRESS = 23,
        TEST_IN_PROGRESS = 24,
        /// <summary>
        /// 255 is the largest byte value and stands apart from the run 1 to 24.
        /// </summary>
        ERR_INTERNAL = 255
    }
}
