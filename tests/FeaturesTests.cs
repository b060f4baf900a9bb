/*
 * Tests Features after it has been given packages, feature states and package states in the order
 * detect reports them. The tests check that the Nlp package state comes back as detected and
 * decides IsProductInstalled, and that only features detected Local read as Local. They also check
 * that a package with no reported state reads as Unknown, and that ToModel passes a Local optional
 * feature on to the Model.
 */
using System.Runtime.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Torlatix.Nlp.Setup.UI.Tests
{
    public class FeaturesTests
    {
        /// <summary>
        /// Feeds Features as Model does during detect.
        /// </summary>
        private static Features Detect(PackageState nlpState)
        {
            var features = new Features();
            features.AddPackage(Features.PackageName);
            features.AddFeature(Features.PackageName, Features.ServerFeatureNames.CoreFiles, FeatureState.Local);
            features.AddFeature(Features.PackageName, Features.ServerFeatureNames.FeatureFiles, FeatureState.Advertised);
            features.AddPackageState(Features.PackageName, nlpState);
            // Other is added with no package state, for the Unknown test below.
            features.AddPackage("Other");
            return features;
        }

        [Theory]
        [InlineData(PackageState.Present, true)]
        [InlineData(PackageState.Absent, false)]
        public void DetectedNlpPackageIsPlannedByItsState(PackageState detected, bool installed)
        {
            var features = Detect(detected);

            Assert.Equal(detected, features.GetPackageState(Features.PackageName));
            Assert.Equal(installed, features.IsProductInstalled);
        }

        [Fact]
        public void OnlyFeaturesDetectedLocalArePlannedLocal()
        {
            var features = Detect(PackageState.Present);

            Assert.Equal(FeatureState.Local, features.GetFeatureState(Features.PackageName, Features.ServerFeatureNames.CoreFiles));
            // Advertised is not Local, so it reads as Absent, and so does a feature name that was
            // never detected.
            Assert.Equal(FeatureState.Absent, features.GetFeatureState(Features.PackageName, Features.ServerFeatureNames.FeatureFiles));
            Assert.Equal(FeatureState.Absent, features.GetFeatureState(Features.PackageName, "Undetected"));
        }

        [Fact]
        public void PackageNotManagedByFeaturesIsUnknown()
        {
            Assert.Equal(PackageState.Unknown, Detect(PackageState.Present).GetPackageState("Other"));
        }

        [Fact]
        public void OptionalFeatureDetectedLocalReachesTheModel()
        {
            var features = Detect(PackageState.Present);
            // Reports FeatureFiles again, now as Local, after Detect gave it Advertised; the
            // assertion expects this later report to be what ToModel sees.
            features.AddFeature(Features.PackageName, Features.ServerFeatureNames.FeatureFiles, FeatureState.Local);
            // Model's constructor needs App, which does not load here; ToModel only sets its fields.
            var model = (Model)FormatterServices.GetUninitializedObject(typeof(Model));

            features.ToModel(model);

            Assert.True(model.Feature);
        }
    }
}
