/*
 * Declares an empty, data-free attribute that can only mark assemblies.
 */
using System;

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ManualNetworkRegistrationAttribute : Attribute
    {

    }
}
