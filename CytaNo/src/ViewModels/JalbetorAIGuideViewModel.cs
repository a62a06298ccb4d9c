/*
 * Drives a three-step guide in which StepIndex selects the localized header and body text and
 * decides which body panel is visible. NextStepCommand and PreviousStepCommand move the step by
 * one within 1..3. UpdateStep then re-queries both commands and raises change notifications for
 * the step-dependent properties, because those are computed on each read rather than stored.
 * Reaching step 3 enables the OK button.
 */
using GalaSoft.MvvmLight.Command;
using CytaNo.Function;
using System.Collections.ObjectModel;
using System.Windows;
using static CytaNo.ViewModels.ActionBaseViewModel;

namespace CytaNo.ViewModels
{
    public class JalbetorAIGuideViewModel : AppViewModel
    {
        /// <summary>
        /// The current step, kept between 1 and 3 by the command methods.
        /// </summary>
        private int StepIndex = 1;

        /// <summary>
        /// Resource keys passed to GetXMLText to fetch each step's texts.
        /// </summary>
        public readonly string BtnJalbetorAICando = "BtnJalbetorAICando";
        public readonly string BtnJalbetorAITermsOfUse = "BtnJalbetorAITermsOfUse";
        public readonly string BtnJalbetorAICandoStart = "BtnJalbetorAICandoStart";
        public readonly string BtnJalbetorAITermsOfUseStart = "BtnJalbetorAITermsOfUseStart";
        public readonly string BtnJalbetorAITermsOfUseEnd = "BtnJalbetorAITermsOfUseEnd";
        public readonly string BtnJalbetorAIConfiguration = "BtnJalbetorAIConfiguration";
        public readonly string BtnJalbetorAIConfigurationStart = "BtnJalbetorAIConfigurationStart";

        public bool IsCandoStep => StepIndex == 1;
        public bool IsTermsOfUseStep => StepIndex == 2;
        public bool IsConfigurationStep => StepIndex == 3;

        /// <summary>
        /// Set to true when step 3 is reached; nothing in this class sets it back to false when
        /// stepping back.
        /// </summary>
        private bool _OkButtonEnable = false;
        public bool OkButtonEnable
        {
            get => _OkButtonEnable;
            set => Set("OkButtonEnable", ref _OkButtonEnable, value);
        }

        public string GuideHeaderText
        {
            get
            {
                // Any step outside 1..3 yields an empty string.
                switch (StepIndex)
                {
                    case 1:
                        return GlobalHelperBase.CurrentLang.GetXMLText(BtnJalbetorAICando);
                    case 2:
                        return GlobalHelperBase.CurrentLang.GetXMLText(BtnJalbetorAITermsOfUse);
                    case 3:
                        return GlobalHelperBase.CurrentLang.GetXMLText(BtnJalbetorAIConfiguration);
                    default:
                        return string.Empty;
                }
            }
        }

        public string GuideBodyStartText
        {
            get
            {
                switch (StepIndex)
                {
                    case 1:
                        return GlobalHelperBase.CurrentLang.GetXMLText(BtnJalbetorAICandoStart);
                    case 2:
                        return GlobalHelperBase.CurrentLang.GetXMLText(BtnJalbetorAITermsOfUseStart);
                    case 3:
                        return GlobalHelperBase.CurrentLang.GetXMLText(BtnJalbetorAIConfigurationStart);
                    default:
                        return string.Empty;
                }
            }
        }

        public string GuideBodyEndText
        {
            get
            {
                // The same closing text is returned for every step.
                return GlobalHelperBase.CurrentLang.GetXMLText(BtnJalbetorAITermsOfUseEnd);
            }
        }

        public string AIIntelDescription
        {
            get
            {
                return "*" + GlobalHelperBase.CurrentLang.GetXMLText("AIIntelDescription");
            }
        }

        public Visibility AIIntelVisibility
        {
            get
            {
                // Visible only for a Chinese language ID; UpdateStep does not notify this
                // property, since it does not depend on the step.
                if (GlobalHelperBase.CurrentLang.IsChineseLangID)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// For steps 1 to 3, exactly one of these three panels is Visible.
        /// </summary>
        public Visibility CandoBodyVisibility => IsCandoStep ? Visibility.Visible : Visibility.Collapsed;
        public Visibility TermsOfUseBodyVisibility => IsTermsOfUseStep ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ConfigurationBodyVisibility => IsConfigurationStep ? Visibility.Visible : Visibility.Collapsed;

        public RelayCommand NextStepCommand { get; private set; }
        public RelayCommand PreviousStepCommand { get; private set; }

        private ObservableCollection<AIActionBase> _AIActionList = null;
        public ObservableCollection<AIActionBase> AIActionList
        {
            get { return _AIActionList; }
            set { Set("AIActionList", ref _AIActionList, value); }
        }

        public Visibility DisplayChineseAIServer
        {
            get
            {
                if (GlobalHelperBase.CurrentLang.IsChineseLangID)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        public JalbetorAIGuideViewModel()
        {
            // Any exception during setup is swallowed.
            try
            {
                //Feature name registration
                Feature = "BtnJalbetorAIGuide";

                NextStepCommand = new RelayCommand(NextStepCommandExecute, CanExecuteNextStep);
                PreviousStepCommand = new RelayCommand(PreviousStepCommandExecute, CanExecutePreviousStep);
            }
            catch
            {
            }
        }


        private bool CanExecuteNextStep()
        {
            // Disabled on the last step; the matching Previous check disables going back from step
            // 1.
            return StepIndex < 3;
        }

        private bool CanExecutePreviousStep()
        {
            return StepIndex > 1;
        }

        public void NextStepCommandExecute()
        {
            // Rechecks the bound so direct calls cannot push StepIndex past 3.
            if (StepIndex < 3)
            {
                StepIndex++;
                UpdateStep();
            }
        }

        public void PreviousStepCommandExecute()
        {
            if (StepIndex > 1)
            {
                StepIndex--;
                UpdateStep();
            }
        }

        private void UpdateStep()
        {
            // Example: Next on step 2 moves to 3, which enables OK and disables Next while
            // Previous stays enabled.
            if (StepIndex == 3)
            {
                OkButtonEnable = true;
            }
            // RelayCommand does not watch StepIndex, so the enabled state of both commands is
            // re-queried here.
            NextStepCommand.RaiseCanExecuteChanged();
            PreviousStepCommand.RaiseCanExecuteChanged();

            // The computed texts and visibilities are refreshed by name; GuideBodyEndText is
            // raised as well, even though it does not vary by step.
            RaisePropertyChanged("GuideHeaderText");
            RaisePropertyChanged("GuideBodyStartText");
            RaisePropertyChanged("GuideBodyEndText");
            RaisePropertyChanged("CandoBodyVisibility"); // Update visibility
            RaisePropertyChanged("TermsOfUseBodyVisibility");
            RaisePropertyChanged("ConfigurationBodyVisibility");
        }
    }
}
