/*
 * Builds the list behind a protocol-and-measure selection table and keeps it in step with user
 * choices. Setting ProtocolSelect, Measures or SymptomsEnabled raises a change for AllTableItems,
 * so the table rebuilds from those three values. Prepare loads the organization's measures from
 * Realm and then calls OnProtocolSelected with the profile's protocol. After that, picking a
 * protocol marks the measures that belong to it, and toggling a single measure clears the protocol
 * so the selection counts as custom.
 */
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
   public class ProtocolSelectViewModel : AbstractProtocolSelectViewModel
   {
      IEnumerable<RegulationMeasure> _measures = null;
      public const string ProtocolHeader = "Select Pre-Defined Protocol:";
      public const string MeasureHeader = "Customize Individual Testing Measures:";
      ProtocolDropdown _protocolSelect = null;
      bool _symptomsEnabled = false;

      /// <summary>
      /// Builds a new list on each read, in this order: header, dropdown, header, symptom row, then
      /// measures. The two headers are added only on Android, and the symptom row only in the
      /// sports environment.
      /// </summary>
      public IEnumerable<object> AllTableItems
      {
         get
         {
            var items = new List<object>() { };

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
               items.Add(new Header(ProtocolHeader));
            }

            if (ProtocolSelect != null)
            {
               items.Add(ProtocolSelect);
            }

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
               items.Add(new Header(MeasureHeader));
            }

            if (AppEnvironment.IsSports)
            {
               // FakeMeasure_Symptoms returns a new object on each read, so setting IsSelected
               // here affects only this copy.
               var cacheItem = FakeMeasure_Symptoms;
               cacheItem.IsSelected = SymptomsEnabled;
               items.Add(cacheItem);
            }

            if (Measures != null)
            {
               items.AddRange(Measures);
            }

            return items;
         }
      }

      IEnumerable<RegulationMeasure> Measures { get => _measures; set { _measures = value; RaisePropertyChanged("AllTableItems"); } }

      /// <summary>
      /// The id -1 is the same value OnMeasureToggled checks to send a toggle to SymptomsEnabled
      /// rather than to Measures.
      /// </summary>
      RegulationMeasure FakeMeasure_Symptoms => new RegulationMeasure { RegulationMeasureId = -1, Name = "Symptom Check", Description = "Symptom Check" };

      public ProtocolDropdown ProtocolSelect
      {
         get => _protocolSelect;
         set
         {
            _protocolSelect = value;
            RaisePropertyChanged("AllTableItems");
         }
      }
      public bool SymptomsEnabled
      {
         // Outside the sports environment the getter always returns false and the setter does
         // nothing, so the field stays unused.
         get => AppEnvironment.IsSports ? _symptomsEnabled : false;
         set
         {
            if (AppEnvironment.IsSports)
            {
               _symptomsEnabled = value;
               RaisePropertyChanged("AllTableItems");
            }
         }
      }

      public override void Prepare(int parameter)
      {
         base.Prepare(parameter);
         var realmInstance = App.GetRealmInstance();

         ProtocolSelect = new ProtocolDropdown
         {
            SelectedProtocol = Profile.OrgProtocol,
            AvailableProtocols = _protocols.Where(x => !x.IsDeleted).ToList()
         };

         // The Realm results are cloned to non-Realm objects, so later IsSelected changes don't
         // write to the database.
         var measures = realmInstance.All<RegulationMeasure>().Where(x => x.OrganizationId == Profile.OrganizationId && !x.IsDeleted).ToList().CloneToNonRealmObjectList().ToList();
         var tempMeasures = new List<RegulationMeasure>();

         foreach (var measure in measures)
         {            //Symptom is caught by _measures in AllTableItems, need to check for the symptom
            // The measure with id 73 is left out of the table.
            if (measure.RegulationMeasureId != 73)
            {
               tempMeasures.Add(measure);
            }
         }

         Measures = tempMeasures;

         SymptomsEnabled = false;

         // This replaces the Measures list set above and marks the measures that belong to the
         // profile's protocol.
         OnProtocolSelected(Profile.OrgProtocol.Id);
      }

      [Obsolete]
      public async override Task ContinueToTests()
      {
         // Only shows this warning and does not navigate anywhere.
         await Dialogs.AlertAsync("You must select a Protocol or at least one Measure to continue.", "Warning");
      }

      public void OnProtocolSelected(int protocolId)
      {
         // If no protocol matches, protocol is null and SymptomsEnabled keeps its current value.
         var protocol = _protocols.FirstOrDefault(x => x.OrganizationProtocolId == protocolId);
         var protocolMeasures = protocolService.GetMeasuresForProtocol(protocol).CloneToNonRealmObjectList().ToList();

         // A new ProtocolDropdown is assigned instead of changing the current one, so the setter
         // runs and raises the change for AllTableItems.
         if (ProtocolSelect.SelectedProtocol != protocol)
         {
            ProtocolSelect = new ProtocolDropdown
            {
               AvailableProtocols = ProtocolSelect.AvailableProtocols,
               SelectedProtocol = protocol
            };
         }

         var dbMeasures = App.GetRealmInstance().All<RegulationMeasure>().Where(x => x.OrganizationId == Profile.OrganizationId && !x.IsDeleted).ToList();
         var tempMeasures = new List<RegulationMeasure>();

         foreach (var measure in dbMeasures)
         {            //Symptom is caught by _measures in AllTableItems, need to check for the symptom
            if (measure.RegulationMeasureId != 73)
            {
               tempMeasures.Add(measure.CloneToNonRealmObject());
            }
         }

         // Select is deferred, so IsSelected is set on the clones in tempMeasures when the
         // sequence is enumerated. A measure counts as selected if its measure id matches, or if
         // its survey id matches a protocol measure that has one.
         Measures = tempMeasures.Select(x =>
         {
            x.IsSelected = protocolMeasures.Any(y =>
               y.RegulationMeasureId == x.RegulationMeasureId
               || (y.OrganizationSurveyId.HasValue && y.OrganizationSurveyId == x.OrganizationSurveyId)); // a matching survey also counts

            return x;
         });

         if (protocol != null)
         {
            SymptomsEnabled = protocol.SymptomsEnabled;
         }
      }

      public void OnMeasureToggled(int measureId, bool isEnabled)
      {
         // Any manual toggle moves the dropdown off the selected protocol, because the selection
         // no longer matches a predefined protocol.
         if (ProtocolSelect.SelectedProtocol != null)
         {
            ProtocolSelect = new ProtocolDropdown
            {
               AvailableProtocols = ProtocolSelect.AvailableProtocols,
               SelectedProtocol = null
            };
         }

         if (measureId == -1) // symptoms
         {
            if (SymptomsEnabled != isEnabled)
            {
               SymptomsEnabled = isEnabled;
            }
         }
         else
         {
            // Each toggle wraps the previous sequence in another Select, and the result is
            // assigned back through the setter so the table refreshes.
            Measures = Measures.Select(x =>
            {
               if (x.RegulationMeasureId == measureId)
               {
                  x.IsSelected = isEnabled;
               }

               return x;
            });
         }
      }
   }
}
