/*
 * Tracks package and feature install states for the bundle's main package and the two Visual C++
 * redistributable packages, plus the states of related packages already on the machine. Packages
 * and features are registered first through the Add methods, and MigrateOnUpgrade then carries old
 * states into them on a major upgrade. ToModel and FromModel copy the main feature flag and the
 * location to and from the UI model. UpdateFromEngine and UpdateEngineVariables move location,
 * language and feature choices between the engine variables, the registry and this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Torlatix.Nlp.Setup.UI.Utility;

namespace Torlatix.Nlp.Setup.UI
{
    public class Features
    {
        private Engine Engine
        {
            get { return App.Current.Engine; }
        }

        public const string VcRedistx64PackageName = "vcredist_x64.exe";
        public const string VcRedistx32PackageName = "vcredist_x86.exe";

        /// <summary>
        /// Dictionary.Add throws if the same related package is reported twice.
        /// </summary>
        public void AddRelatedPackage(string package, RelatedOperation operation)
        {
            RelatedPackages.Add(package, new RelatedPackage(operation));
        }

        public void AddRelatedFeature(string package, string feature, FeatureState state)
        {
            // The related package must have been added first; an unknown id throws
            // KeyNotFoundException.
            RelatedPackages[package].AddFeature(feature, state);
        }

        /// <summary>
        /// Only major-upgrade entries are migrated: a redistributable package is simply marked
        /// Present, and the main package receives the old feature states.
        /// </summary>
        public void MigrateOnUpgrade()
        {
            foreach (var relatedPackage in RelatedPackages)
            {
                var packageId = relatedPackage.Key;
                if (relatedPackage.Value.RelatedOperation == RelatedOperation.MajorUpgrade)
                {
                    var package = Packages[packageId];
                    if (package != null)
                    {
                        if (packageId.Equals(VcRedistx32PackageName) || packageId.Equals(VcRedistx64PackageName))
                        {
                            this.Log(LogLevel.Verbose,
                                $"Migrating package state. Package '{packageId}' is marked as {PackageState.Present}.");
                            package.SetLocal(true);
                        }
                        else if (packageId.Equals(PackageName))
                        {
                            this.Log(LogLevel.Verbose, $"Migrating features for package '{packageId}'...");
                            MigrateFeatures(package, relatedPackage.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each old feature state onto the new package, but only for features the new
        /// package also declares, e.g. old {A: Local, B: Absent} and new {A, C} sets only A, to
        /// Local.
        /// </summary>
        private void MigrateFeatures(Package packageToInstall, RelatedPackage existingPackage)
        {
            foreach (var featureState in existingPackage.Features)
            {
                string feature = featureState.Key;
                if (packageToInstall.Features.ContainsKey(feature))
                {
                    var state = existingPackage.Features[feature];
                    var oldState = packageToInstall.Features[feature];
                    packageToInstall.AddFeature(feature, state);
                    this.Log(LogLevel.Verbose, $"Migrating feature state. Feature '{feature}' is marked as '{state}'.");
                }
            }
        }

        /// <summary>
        /// Any state other than Absent, including Unknown, counts as installed.
        /// </summary>
        public bool IsProductInstalled
        {
            get { return this.ServerPackage.State != PackageState.Absent; }
        }

        public void AddPackage(string package)
        {
            // New packages start as Unknown; a duplicate id throws.
            this.Packages.Add(package, new Package {State = PackageState.Unknown});
        }

        public void AddFeature(string package, string feature, FeatureState state)
        {
            this.Packages[package].AddFeature(feature, state);
        }

        public void AddPackageState(string package, PackageState state)
        {
            this.Packages[package].State = state;
        }

        public void AddPackageFeatureState(string package, string feature, FeatureState state)
        {
            this.Packages[package].AddFeature(feature, state);
        }

        public void ToModel(Model model)
        {
            model.Location = this.Location;
            // The model's Feature flag is true only if the NlpFeature feature is recorded as
            // Local.
            model.Feature = this.ServerPackage.IsLocal(ServerFeatureNames.FeatureFiles);
        }

        public void FromModel(Model model)
        {
            this.ServerPackage.SetLocal(ServerFeatureNames.FeatureFiles, model.Feature);
            // Core files are requested unless the model's action is Uninstall.
            this.ServerPackage.SetLocal(ServerFeatureNames.CoreFiles, model.InstallAction == LaunchAction.Uninstall ? false : true);
            // Recomputes the package state from its features: an empty string forces no feature to
            // Absent, so the package becomes Present if either feature is not Absent.
            this.ServerPackage.UpdateState(string.Empty);

            this.Feature = model.Feature;

            this.ProductLanguage = model.ProductLanguage;
            this.Location = model.Location;
        }

        public FeatureState GetFeatureState(string packageId, string feature)
        {
            // A feature that was never registered counts as Absent.
            return !this.Packages[packageId].IsLocal(feature) ? FeatureState.Absent : FeatureState.Local;
        }

        public PackageState GetPackageState(string packageId)
        {
            // Only the main and redistributable packages get a computed state; other ids report
            // Unknown, and a listed id that was not yet added throws.
            if (packageId == PackageName || packageId == VcRedistx64PackageName || packageId == VcRedistx32PackageName)
            {
                return !this.Packages[packageId].IsLocal() ? PackageState.Absent : PackageState.Present;
            }
            return PackageState.Unknown;
        }

        public RelatedOperation GetPackageUpdateOperation(string packageId)
        {
            return this.Packages[packageId].Operation;
        }

        public void SetPackageUpdateOperation(string packageId, RelatedOperation operation)
        {
            this.Packages[packageId].Operation = operation;
        }

        public void UpdateFromEngine()
        {
            // The engine's INSTALLDIR is the default; an InstallDir value under the product's
            // LocalMachine registry key, when present, overrides it.
            Location = App.Current.Engine.StringVariables["INSTALLDIR"];

            using RegistryKey configurationRegistryKey = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.LocalMachine, "SOFTWARE\\TORLATIX\\NLP Components\\3.0", false);
            if (configurationRegistryKey != null)
            {
                var parameters = configurationRegistryKey.GetValue(KeyName_InstallDir);
                if (parameters != null)
                {
                    Location = parameters.ToString();
                    this.Log(LogLevel.Verbose, $"{KeyName_InstallDir} restored: {parameters}");
                }
            }
        }

        public void UpdateEngineVariables()
        {
            Engine.StringVariables["INSTALLDIR"] = Location;
            // Languages other than the default 1033 produce a colon-prefixed value, e.g. 1031
            // gives ":1031", while 1033 gives an empty string.
            Engine.StringVariables["TRANSFORMS"] = (ProductLanguage != 1033 ? ":" + ProductLanguage : "");
            // FEATURE_NAME is "1" when the feature is chosen and empty otherwise.
            Engine.StringVariables["FEATURE_NAME"] = Feature ? "1" : "";
        }

        private string Location = string.Empty;
        public int ProductLanguage = 1033;

        public const string PackageName = "Nlp";

        private const string KeyName_InstallDir = "InstallDir";

        /// <summary>
        /// Keyed by package id; the ServerPackage and redistributable properties below throw if
        /// their ids were never added.
        /// </summary>
        private readonly Dictionary<string, Package> Packages = new Dictionary<string, Package>();

        private Package ServerPackage
        {
            get { return this.Packages[PackageName]; }
        }

        private Package VcRedistx64Package
        {
            get { return this.Packages[VcRedistx64PackageName]; }
        }

        private Package VcRedistx32Package
        {
            get { return this.Packages[VcRedistx32PackageName]; }
        }

        /// <summary>
        /// Set from the model in FromModel and read by UpdateEngineVariables.
        /// </summary>
        private bool Feature;

        private readonly Dictionary<string, RelatedPackage> RelatedPackages = new Dictionary<string, RelatedPackage>();

        public static class ServerFeatureNames
        {
            public const string CoreFiles = "NlpCore";
            public const string FeatureFiles = "NlpFeature";
        }

        /// <summary>
        /// Holds one package's overall state, its related operation and a map of feature states;
        /// both IsLocal overloads test only for Present or Local.
        /// </summary>
        private class Package
        {
            public void AddFeature(string feature, FeatureState state) {
                if (Features.ContainsKey(feature)) {
                    Features[feature] = state;
                }
                else {
                    Features.Add(feature, state);
                }
            }

            public bool IsLocal() {
                return State == PackageState.Present;
            }

            public void SetLocal(bool value) {
                State = value ? PackageState.Present : PackageState.Absent;
            }

            public bool IsLocal(string feature) {
                return Features.ContainsKey(feature) && Features[feature] == FeatureState.Local;
            }

            public void SetLocal(string feature, bool value) {
                Features[feature] = value ? FeatureState.Local : FeatureState.Absent;
            }

            /// <summary>
            /// Starts from Absent, optionally forces the named feature to Absent, then sets Present
            /// as soon as one feature is not Absent; e.g. {Core: Local, Feature: Absent} gives
            /// Present, and all Absent gives Absent.
            /// </summary>
            public void UpdateState(string hidden) {
                State = PackageState.Absent;

                if (hidden != string.Empty)
                {
                    Features[hidden] = FeatureState.Absent;
                }

                foreach (FeatureState featureState in Features.Values.Where(featureState => featureState != FeatureState.Absent))
                {
                    State = PackageState.Present;
                    return;
                }
            }

            public PackageState State;

            public RelatedOperation Operation;

            public readonly Dictionary<string, FeatureState> Features = new Dictionary<string, FeatureState>();
        }

        /// <summary>
        /// Records a package already on the machine, with how it relates to this bundle and its
        /// feature states; AddFeature throws on a repeated feature name.
        /// </summary>
        private class RelatedPackage
        {
            public RelatedPackage(RelatedOperation operation) {
                RelatedOperation = operation;
            }

            public void AddFeature(string feature, FeatureState state)
            {
                Features.Add(feature, state);
            }

            public RelatedOperation RelatedOperation;

            public readonly Dictionary<string, FeatureState> Features = new Dictionary<string, FeatureState>();
        }
    }
}
