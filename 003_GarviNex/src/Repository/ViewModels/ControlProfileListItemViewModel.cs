/*
 * Wraps one local control profile for display as a list item, turning its name, description, file
 * path and dates into short strings for binding. Each text property is computed from the current
 * profile on every read rather than stored, so the ControlProfile setter raises change
 * notifications for all of them. Load, open-folder and upload commands are assigned from outside,
 * and ButtonsVisible is toggled through ShowButtons and HideButtons.
 */
using GarviNex.ViewModels;
using AlvoTro.Models;
using AlvoTro.Platform;
using ReactiveUI;
using System;
using System.Reactive;

namespace GarviNex.Repository.ViewModels
{
    public class ControlProfileListItemViewModel : ViewModelBase
    {
        private LocalControlProfile _controlProfile;

        private ReactiveCommand<Unit, Unit>? _loadCommand;
        private ReactiveCommand<Unit, Unit>? _uploadProfileCommand;
        private bool _buttonsVisible;
        public LocalControlProfile ControlProfile
        {
            get => _controlProfile;
            set
            {
                // The derived properties below have no fields of their own, so bound views only
                // refresh them because of these extra notifications; a new derived property must
                // be added to this list too.
                this.RaiseAndSetIfChanged(ref _controlProfile, value);
                this.RaisePropertyChanged(nameof(ProfileName));
                this.RaisePropertyChanged(nameof(Description));
                this.RaisePropertyChanged(nameof(FileName));
                this.RaisePropertyChanged(nameof(ShortDesc));
                this.RaisePropertyChanged(nameof(UpdateDate));
                this.RaisePropertyChanged(nameof(LastChanged));

            }
        }
        public string ProfileName
        {
            // Names longer than 30 characters are cut to their first 30, with no ellipsis.
            get { return ControlProfile.ProfileName.Length > 30 ? ControlProfile.ProfileName.Substring(0,30) : ControlProfile.ProfileName; }
        }
        public string Description
        {
            get { return _controlProfile.Description.Length > 30 ? _controlProfile.Description.Substring(0, 30) : _controlProfile.Description; }
        }
        public string ShortDesc
        {
            get
            {
                // Line breaks become ". " so a multi-line description reads as one line; a break
                // right after a period would give ". ." and is collapsed, and doubled spaces are
                // reduced.
                var shortDesc = _controlProfile.Description.ReplaceLineEndings(". ").Replace(". .", ". ").Replace("  ", " ");
                
                // Anything over 64 characters keeps 61 and gains "...", so the result is at most
                // 64; for example 70 characters give 61 plus "..." for 64.
                return shortDesc.Length > 64 ? shortDesc.Substring(0, 61) + "..." : shortDesc; 
            }
        }
        public string FileName
        {
            get
            {
                // Drops the configured folder path and one more character for the separator, so
                // folder "C:\A" and file "C:\A\p.xml" give "p.xml"; the file name must be longer
                // than the folder path or Substring throws.
                var shortName = _controlProfile.FileName.Substring(_config.Settings.StarCitizenFolder!.Length+1);
                return shortName.Length > 30 ? shortName.Substring(0, 30) : shortName;
            }
        }
        public string UpdateDate
        {
            get
            {
                DateTime updatedDate = DateTime.MinValue;
                // MinValue marks a profile that was never updated, so the created date is shown
                // instead.
                if (ControlProfile.UpdateDate != DateTime.MinValue)
                    updatedDate = ControlProfile.UpdateDate;
                else
                    updatedDate = ControlProfile.CreatedDate;
                return updatedDate.ToString();
            }
        }
        public string LastChanged
        {
            get
            {
                int durationCount = 0;
                string durationMeasure = "";
                // A profile never updated counts from its created date, as in UpdateDate.
                var durationSpan = DateTime.Now - (ControlProfile.UpdateDate != DateTime.MinValue
                    ? ControlProfile.UpdateDate : ControlProfile.CreatedDate);

                // Picks the largest unit that fits, using 365-day years, 30-day months and 7-day
                // weeks, truncating the count; for example 45 days gives 1 month, 400 days 1 year
                // and 10 days 1 week.
                if (durationSpan.TotalDays > 365)
                {
                    durationCount = (int)(durationSpan.TotalDays / 365);
                    durationMeasure = "year";
                }
                else if (durationSpan.TotalDays > 30)
                {
                    durationCount = (int)(durationSpan.TotalDays / 30);
                    durationMeasure = "month";
                }
                else if (durationSpan.TotalDays > 6)
                {
                    durationCount = (int)(durationSpan.TotalDays / 7);
                    durationMeasure = "week";
                }
                else if (durationSpan.TotalDays >= 1)
                {
                    durationCount = (int)(durationSpan.TotalDays);
                    durationMeasure = "day";
                }
                else if (durationSpan.TotalHours >= 1)
                {
                    durationCount = (int)(durationSpan.TotalHours);
                    durationMeasure = "hour";
                }
                else if (durationSpan.TotalMinutes >= 1)
                {
                    durationCount = (int)(durationSpan.TotalMinutes);
                    durationMeasure = "minute";
                }
                else if (durationSpan.TotalSeconds > 0)
                {
                    durationCount = (int)(durationSpan.TotalSeconds);
                    durationMeasure = "second";
                }
                // Only counts above one take a plural, so 1 gives "1 day ago" and 3 gives "3 days
                // ago".
                if (durationCount > 1)
                    durationMeasure += "s";

                return $"{durationCount} {durationMeasure} ago";
            }
        }
        public ControlProfileListItemViewModel(IPlatform platform) : base(platform)
        {
            // Starts with an empty profile so the getters have an object to read before a real
            // profile is assigned.
            _controlProfile = new LocalControlProfile();
        }
        public ReactiveCommand<Unit, Unit>? LoadCommand
        {
            get => _loadCommand;
            set
            {
                this.RaiseAndSetIfChanged(ref _loadCommand, value);
            }
        }
        public ReactiveCommand<Unit, Unit>? OpenFolderCommand { get; set; }
        public ReactiveCommand<Unit, Unit>? UploadProfileCommand
        {
            get => _uploadProfileCommand;
            set
            {
                this.RaiseAndSetIfChanged(ref _uploadProfileCommand, value);
            }
        }

        public bool ButtonsVisible 
        {
            get => _buttonsVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _buttonsVisible, value);
            }
        }
        public void ShowButtons()
        {
            ButtonsVisible = true;
        }
        public void HideButtons()
        {
            ButtonsVisible = false;
        }

    }
}
