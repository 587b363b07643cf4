/*
 * Holds a build number string constant; the class cannot be instantiated from outside.
 */
using System;

namespace Dorvevia.VersionInfo
{
    internal class BuildInfo
    {
        public const String Number = "8859";

        private BuildInfo()
        {
        }
    }
}
