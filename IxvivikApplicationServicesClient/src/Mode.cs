/*
 * Defines two client modes; values start at one, so default(Mode) matches neither.
 */
namespace Ixvivik.ApplicationServicesClientUI
{
    public enum Mode
    {
        DefaultLicenseMode = 1,
        RegisterCustomerMode = 2
    }
}
