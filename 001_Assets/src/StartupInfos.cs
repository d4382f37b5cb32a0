/*
 * Holds fixed per-language tables of the training modules, module groups and difficulty levels to
 * hide, plus the languages without a leaderboard, and answers lookups on them. The tables are
 * static fields filled once when the class is first used. The two dictionary builders run as field
 * initializers in textual order, and then the static constructor replaces the empty leaderboard
 * set. Each public lookup takes a language code such as "ko-KR" and gives an empty result for a
 * language with no entry.
 */
using System.Collections.Generic;
using static GlobalConst;
using System;

namespace HA
{
    public class StartupInfos
    {

        /***STARTUP INFOS*****/
        //hidding of infos for a specific language, see TrainingModulesToHide(.), TrainingModuleGroupsToHide(.) and DifficultiesToHide(.)


        /// <summary>
        /// language -> list of trainings to hide
        /// </summary>
        private static Dictionary<string, List<HA_TrainModule>> trainingModulesToHide = _ConstructTrainingModulesToHide();


        /// <summary>
        /// Starts with explicit entries for pl-PL and ko-KR, then gives the four APH modules to
        /// every available language not found in APHA_TRANSLATED. Dictionary.Add throws on a key
        /// already present, so pl-PL and ko-KR must be translated or unavailable, or type
        /// initialization throws.
        /// </summary>
        private static Dictionary<string, List<HA_TrainModule>> _ConstructTrainingModulesToHide()
        {
            Dictionary<string, List<HA_TrainModule>> tmth = new Dictionary<string, List<HA_TrainModule>>();
            //TIME not available for polish as is
            tmth.Add("pl-PL", new List<HA_TrainModule> { HA_TrainModule.TIME });
            tmth.Add("ko-KR", new List<HA_TrainModule> { HA_TrainModule.APH2 });
            foreach (string lang in AVAILABLE_LANGUAGES)
            {
                if (APHA_TRANSLATED.IndexOf(lang) < 0)
                {
                    AddAPHAToLanguage(ref tmth, lang);
                }
            }


            return tmth;
        }

        /// <summary>
        /// es-ES is the only language that hides a whole module group.
        /// </summary>
        static Dictionary<string, List<HA_ModuleGroups>> trainingModuleGroupsToHide = new Dictionary<string, List<HA_ModuleGroups>>
        {
            {
                "es-ES", new List<HA_ModuleGroups>{ HA_ModuleGroups.Aphasia }
            }
        };

        /// <summary>
        /// language -> training -> list of difficuties to hide
        /// </summary>
        static Dictionary<string, Dictionary<HA_TrainModule, List<int>>> difficultiesToHide = _ConstructDifficultiesToHide();

        /// <summary>
        /// Nested table of language, then module, then difficulty indices. Only ko-KR has entries,
        /// so (ko-KR, VISP) yields {4, 5} and every other language yields nothing.
        /// </summary>
        static Dictionary<string, Dictionary<HA_TrainModule, List<int>>> _ConstructDifficultiesToHide()
        {
            var dth = new Dictionary<string, Dictionary<HA_TrainModule, List<int>>>();
            var dthKR = new Dictionary<HA_TrainModule, List<int> >();
            dthKR.Add(
                 HA_TrainModule.VISP,
                 new List<int> { 4, 5 }
            );
            dthKR.Add(
                 HA_TrainModule.APH2,
                 new List<int> { 3 }
            );
            dthKR.Add(
                 HA_TrainModule.VISE,
                 new List<int> { 0 }
            );
            dth.Add("ko-KR",
            dthKR);
            return dth;
        }

        private static HashSet<string> languagesWithoutLeaderBoard = new HashSet<string>();

        /// <summary>
        /// Runs after all static field initializers, so the empty set assigned at the field is
        /// replaced here by a set holding only LANG_KO_KR.
        /// </summary>
        static StartupInfos()
        {
            languagesWithoutLeaderBoard = new HashSet<string>(new[]{
                LANG_KO_KR
            });
        }

        private static void AddAPHAToLanguage(ref Dictionary<string, List<HA_TrainModule>> tmth, string lang)
        {
            tmth.Add(lang, new List<HA_TrainModule> {
                    HA_TrainModule.APH0,
                    HA_TrainModule.APH1,
                    HA_TrainModule.APH2,
                    HA_TrainModule.APH3
            });
        }

        /// <summary>
        /// Returns the stored list itself when the language has an entry, so a caller that changes
        /// it changes every later result; an unknown language gets a new empty list.
        /// </summary>
        public static List<HA_TrainModule> TrainingModulesToHide(string lang)
        {
            if (trainingModulesToHide == null || !trainingModulesToHide.ContainsKey(lang))
                return new List<HA_TrainModule>();
            return trainingModulesToHide[lang];
        }

        public static List<HA_ModuleGroups> TrainingModuleGroupsToHide(string lang)
        {
            if (trainingModuleGroupsToHide == null || !trainingModuleGroupsToHide.ContainsKey(lang))
                return new List<HA_ModuleGroups>();
            return trainingModuleGroupsToHide[lang];
        }

        /// <summary>
        /// A missing language and a missing module under a known language both give a new empty
        /// list: ko-KR with TIME gives empty, while ko-KR with APH2 gives {3}.
        /// </summary>
        public static List<int> DifficultiesToHide(string lang, HA_TrainModule training)
        {
            if (difficultiesToHide == null || !difficultiesToHide.ContainsKey(lang))
                return new List<int>();
            var dth = difficultiesToHide[lang];
            if (!dth.ContainsKey(training)) return new List<int>();
            return dth[training];
        }

        /// <summary>
        /// The default string comparer is ordinal and case-sensitive, so only the exact value of
        /// LANG_KO_KR matches.
        /// </summary>
        public static bool LanguageIsWithoutLeaderboard(string lang)
        {
            if (languagesWithoutLeaderBoard == null) return false;
            return languagesWithoutLeaderBoard.Contains(lang);
        }
    }

    /***END STARTUP INFOS*****/
}
