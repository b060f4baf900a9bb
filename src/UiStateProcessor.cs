/*
 * Decides which wizard page type follows the current page, given how the user left it. A table
 * maps each pair of page type and exit to an ordered list of candidate target types, each with an
 * optional condition read from the model at call time. Process returns the first candidate whose
 * condition is absent or true. InitializeTransitions fills the table during construction, and a
 * null page stands for the start, before any page is shown.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

#endregion

namespace Torlatix.Nlp.Setup.UI
{
    public class UiStateProcessor
    {
        /// <summary>
        /// Ways a page can be left; NextAuto is the automatic advance, which may keep the current
        /// page on screen.
        /// </summary>
        public enum PageExit
        {
            Next,

            Cancel,

            Back,

            NextAuto,

            Modify,

            Uninstall,

            Repair
        }

        /// <summary>
        /// Registers a whole candidate list for one pair; the table's list overload throws if the
        /// pair already exists.
        /// </summary>
        private void AddTransition(Type current, PageExit exit, IEnumerable<Tuple<Type, Func<bool>>> conditions)
        {
            State currentPage = new State(current, exit);
            Transitions.Add(currentPage, conditions);
        }

        /// <summary>
        /// Registers one unconditional target; a null target type is a valid entry and is returned
        /// as such by Process.
        /// </summary>
        private void AddTransition(Type current, PageExit exit, Type target)
        {
            State currentPage = new State(current, exit);
            Transitions.Add(currentPage, new Tuple<Type, Func<bool>>(target, null));
        }

        public UiStateProcessor(Model model)
        {
            InitializeTransitions(model);
        }

        public Type Process(object page, PageExit next)
        {
            // A null page gives a null key type, which matches only the entry added by
            // initNullPage.
            Type type = page?.GetType();
            State currentPage = new State(type, next);
            if (!Transitions.TryGetValue(currentPage, out List<Tuple<Type, Func<bool>>> possibleTransitions))
            {
                throw new Exception($"Invalid page transition: {type} -> {next}");
            }
            // Order decides: for DetectPage Next with IsBuiltInCall true, MustShowEula false and
            // HasErrors true, the first entry already matches and ServerOptionsPage is returned,
            // not ErrorPage.
            foreach (Tuple<Type, Func<bool>> transition in possibleTransitions)
            {
                if (transition.Item2 == null || transition.Item2())
                {
                    this.Log(LogLevel.Verbose, "Page transition: " + type + " -> " + next + " = " + transition.Item1);
                    return transition.Item1;
                }
            }
            // Reached when every candidate has a condition and all of them return false.
            throw new Exception($"Invalid page transition: {type} -> {next} {possibleTransitions}");
        }

        /// <summary>
        /// The exit's list must already be registered, so each call here follows the matching
        /// AddTransition.
        /// </summary>
        private void AddAutoTransitions(Model model, Type current, PageExit exit, PageExit exitAuto = PageExit.NextAuto)
        {
            if (!Transitions.TryGetValue(new State(current, exit), out List<Tuple<Type, Func<bool>>> transitions))
            {
                throw new Exception($"Page transition not initialized: {current} -> {exit}");
            }
            // Copies the list so the inserted entry does not change the plain exit, then puts a
            // stay-on-current-page candidate first: unless model.AutoGoNext is set, NextAuto
            // returns the current page type; otherwise the copied rules apply.
            List<Tuple<Type, Func<bool>>> autoTransition = transitions.ToList();
            autoTransition.Insert(0, new Tuple<Type, Func<bool>>(current, () => !model.AutoGoNext));
            AddTransition(current, exitAuto, autoTransition);
        }

        /// <summary>
        /// Key of the transition table; two states are equal when page type and exit match,
        /// including when both page types are null.
        /// </summary>
        private class State
        {
            private readonly Type _state;
            private readonly PageExit _exit;

            protected bool Equals(State other) => _state == other._state && _exit == other._exit;

            public override bool Equals(object obj) {
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                return obj.GetType() == GetType() && Equals((State) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Multiplies the page type's hash by 397 and XORs it with the exit's integer
                    // value; a null type hashes as 0, so (null, Next) hashes to 0 ^ 0 = 0.
                    return ((_state != null ? _state.GetHashCode() : 0) * 397) ^ (int) _exit;
                }
            }

            public static bool operator ==(State left, State right) => Equals(left, right);

            public static bool operator !=(State left, State right) => !Equals(left, right);

            public State(Type state, PageExit exit)
            {
                _state = state;
                _exit = exit;
            }
        }

        /// <summary>
        /// Maps a key to a list of values: the single-value Add appends to an existing list or
        /// creates one, while the enumerable Add stores a copy and throws on a key already present.
        /// </summary>
        private class ConditionExitsTable<TKey, TValue>
        {
            private readonly Dictionary<TKey, List<TValue>> _data = new Dictionary<TKey, List<TValue>>();

            public void Add(TKey k, TValue v)
            {
                if (_data.TryGetValue(k, out List<TValue> values))
                {
                    values.Add(v);
                    return;
                }
                _data.Add(k, new List<TValue> {v});
            }

            public void Add(TKey k, IEnumerable<TValue> v)
            {
                _data.Add(k, v.ToList());
            }

            public bool TryGetValue(TKey k, out List<TValue> value) => _data.TryGetValue(k, out value);
        }

        /// <summary>
        /// Static, so the table belongs to the class rather than to one instance.
        /// </summary>
        private static readonly ConditionExitsTable<State, Tuple<Type, Func<bool>>>
            Transitions = new ConditionExitsTable<State, Tuple<Type, Func<bool>>>();

        /// <summary>
        /// Registration order matters only where AddAutoTransitions copies an exit list, and each
        /// init method does that after registering the exit.
        /// </summary>
        private void InitializeTransitions(Model model)
        {
            initNullPage();
            initFirstPage(model);
            initDetectPage(model);
            initStartPage();
            initEulaPage(model);
            initModifyPage();
            initServerOptionsPage(model);
            initPlanPage(model);
            initRepairPage();
            initOutOfSpacePage();
            initUninstallPage();
            initApplyPage(model);
            initErrorPage(model);
            initEndPage();
            initSuccessPage();
        }

        private void initSuccessPage() {
            AddTransition(typeof (SuccessPage), PageExit.Cancel, (Type) null);
        }

        private void initEndPage() {
            AddTransition(typeof (EndPage), PageExit.Cancel, (Type) null);
        }

        private void initErrorPage(Model model) {
            // An automatic advance keeps the error page on screen unless the run is silent, in
            // which case the result is null.
            AddTransition(typeof (ErrorPage), PageExit.NextAuto,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (ErrorPage), () => !model.IsSilentMode),
                    new Tuple<Type, Func<bool>>(null, null)
                });
            AddTransition(typeof (ErrorPage), PageExit.Cancel, (Type) null);
        }

        private void initApplyPage(Model model) {
            // Errors win over everything; without full UI the result is null, otherwise EndPage.
            AddTransition(typeof (ApplyPage), PageExit.Next,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (ErrorPage), () => model.HasErrors),
                    new Tuple<Type, Func<bool>>(null, () => !model.IsFullUIMode),
                    new Tuple<Type, Func<bool>>(typeof (EndPage), null),
                });
            // NextAuto stays on ApplyPage until model.AutoGoNext is true, then follows the three
            // Next rules above.
            AddAutoTransitions(model, typeof (ApplyPage), PageExit.Next, PageExit.NextAuto);
            AddTransition(typeof (ApplyPage), PageExit.Cancel, (Type) null);
        }

        private void initUninstallPage() {
            AddTransition(typeof (UninstallPage), PageExit.Next, typeof (PlanPage));
            AddTransition(typeof (UninstallPage), PageExit.Cancel, (Type) null);
        }

        private void initRepairPage() {
            AddTransition(typeof (RepairPage), PageExit.Next, typeof (PlanPage));
            AddTransition(typeof (RepairPage), PageExit.Cancel, (Type) null);
        }

        private void initOutOfSpacePage() {
            // Back returns to the destination folder, where another folder can be chosen.
            AddTransition(typeof (OutOfSpacePage), PageExit.Back, typeof (ServerOptionsPage));
        }

        private void initPlanPage(Model model) {
            // With both HasErrors and IsOutOfDiskSpace true, ErrorPage is chosen because it is
            // listed first.
            AddTransition(typeof (PlanPage), PageExit.Next,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (ErrorPage), () => model.HasErrors),
                    new Tuple<Type, Func<bool>>(typeof (OutOfSpacePage), () => model.IsOutOfDiskSpace),
                    new Tuple<Type, Func<bool>>(typeof (ApplyPage), null),
                });
            AddAutoTransitions(model, typeof (PlanPage), PageExit.Next, PageExit.NextAuto);
            AddTransition(typeof (PlanPage), PageExit.Cancel, (Type) null);
        }

        private void initServerOptionsPage(Model model) {
            AddTransition(typeof (ServerOptionsPage), PageExit.Back, typeof (EulaPage));
            AddTransition(typeof (ServerOptionsPage), PageExit.Next,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (ErrorPage), () => model.HasErrors),
                    new Tuple<Type, Func<bool>>(typeof (PlanPage), null)
                });
            AddTransition(typeof (ServerOptionsPage), PageExit.Cancel, (Type) null);
        }

        private void initModifyPage() {
            // Each choice on the modify page has its own exit with a single unconditional target.
            AddTransition(typeof (ModifyPage), PageExit.Modify,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (ServerOptionsPage), null)
                });
            AddTransition(typeof (ModifyPage), PageExit.Uninstall,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (UninstallPage), null)
                });
            AddTransition(typeof (ModifyPage), PageExit.Repair,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (RepairPage), null)
                });
            AddTransition(typeof (ModifyPage), PageExit.Cancel, (Type) null);
        }

        private void initEulaPage(Model model) {
            AddTransition(typeof (EulaPage), PageExit.Next, typeof (ServerOptionsPage));
            // The two conditions exclude each other, so exactly one matches: StartPage for a
            // normal run, null for a built-in call.
            AddTransition(typeof (EulaPage), PageExit.Back,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (StartPage), () => !model.IsBuiltInCall),
                    new Tuple<Type, Func<bool>>(null, () => model.IsBuiltInCall)
                });
        }

        private void initStartPage() {
            AddTransition(typeof (StartPage), PageExit.Next, typeof (EulaPage));
            AddTransition(typeof (StartPage), PageExit.Cancel, (Type) null);
        }

        private void initDetectPage(Model model) {
            // Checked top to bottom, with StartPage as the fallback; e.g. not built-in, no errors,
            // full UI, InstallAction Uninstall and no bundle upgrade required gives UninstallPage,
            // since Repair is tested before it and fails.
            AddTransition(typeof (DetectPage), PageExit.Next,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (ServerOptionsPage),
                        () => model.IsBuiltInCall && !model.MustShowEula),
                    new Tuple<Type, Func<bool>>(typeof (ErrorPage), () => model.HasErrors),
                    new Tuple<Type, Func<bool>>(typeof (PlanPage), () => !model.IsFullUIMode),
                    new Tuple<Type, Func<bool>>(typeof (RepairPage),
                        () => model.InstallAction == LaunchAction.Repair || model.IsBundleUpgradeRequired),
                    new Tuple<Type, Func<bool>>(typeof (UninstallPage),
                        () => model.InstallAction == LaunchAction.Uninstall),
                    new Tuple<Type, Func<bool>>(typeof (ModifyPage), () => model.InstallAction == LaunchAction.Modify),
                    new Tuple<Type, Func<bool>>(typeof (EulaPage),
                        () => model.WasModulesUsed || (model.IsBuiltInCall && model.MustShowEula)),
                    new Tuple<Type, Func<bool>>(typeof (StartPage), null)
                });
            AddAutoTransitions(model, typeof (DetectPage), PageExit.Next, PageExit.NextAuto);
            AddTransition(typeof (DetectPage), PageExit.Cancel, (Type) null);
        }

        private void initFirstPage(Model model) {
            // The first page advances to detection unless the model already holds errors.
            AddTransition(typeof (FirstPage), PageExit.Next,
                new[] {
                    new Tuple<Type, Func<bool>>(typeof (ErrorPage), () => model.HasErrors),
                    new Tuple<Type, Func<bool>>(typeof (DetectPage), null)
                });
            AddAutoTransitions(model, typeof (FirstPage), PageExit.Next, PageExit.NextAuto);
            AddTransition(typeof (FirstPage), PageExit.Cancel, (Type) null);
        }

        private void initNullPage() {
            // Entry point: Process(null, Next) yields FirstPage.
            AddTransition(null, PageExit.Next, typeof (FirstPage));
        }
    }
}
