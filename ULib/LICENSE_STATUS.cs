/*
 * Three licence states: trial, expired or activated.
 */
namespace ULib
{
    public enum LICENSE_STATUS
    {
        TRIAL,
        EXPIRED,
        ACTIVATED
    }
}
