/*
 * Loads each package assembly and reads the entry names in its VSPackage.resources stream with
 * DeserializingResourceReader. The test checks that those names are exactly the registration
 * strings and icon. It reads only the keys, not the values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources.Extensions;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// ObraTixPackage and SolvaVexPackage name InstalledProductRegistration's strings #110 and #112 and
    /// icon 400: each package assembly carries them in its VSPackage resources.
    /// </summary>
    public class PackageResourcesTests
    {
        [Theory]
        [InlineData("Visualizer2010.dll")]
        [InlineData("SolvaVex.dll")]
        public void EachPackageCarriesItsRegistrationResources(string assembly)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly);
            using (var reader = new DeserializingResourceReader(Assembly.LoadFrom(path).GetManifestResourceStream("VSPackage.resources")))
            {
                var names = new List<string>();
                for (var entry = reader.GetEnumerator(); entry.MoveNext();) names.Add((string)entry.Key);

                // The names are sorted so resource order does not matter; an extra or missing
                // entry still fails.
                Assert.Equal(new[] { "110", "112", "400" }, names.OrderBy(name => name));
            }
        }
    }
}
