/*
 * Keeps a form set's forms in a local JSON cache under the forms folder and refreshes it from the
 * server. The server supplies only forms whose `lastUpdated` is newer than the cached copy.
 * Loading runs in a fixed order: read the cached forms file, compare it with the inherited `forms`
 * list to pick ids to fetch, download those, then merge. The merge prunes, replaces and appends,
 * rebuilds `Forms` and rewrites the file. Static helpers read and write the form set and group
 * files, and delete the files of form sets that have left every group.
 */
using selbeVio.Common.ClientTools;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.Common.FormsProcessing;
using selbeVio.Common.Models;
using selbeVio.Common.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace selbeVio.eSign
{
    public class FormSet : FormSetModel
    {
        /// <summary>
        /// Filled by the constructor with one entry per signer type, in the model's order.
        /// </summary>
        public DocumentSignerList DocumentSigners { get; } = new DocumentSignerList();

        public List<RemoteDocumentSigner> RemoteDocumetSigners { get; } = new List<RemoteDocumentSigner>();


        /// <summary>
        /// The merged full forms, rebuilt by each SyncForms call. The inherited `forms` list holds
        /// the id, `keyForm` flag and `lastUpdated` used to decide what to fetch and what to prune.
        /// </summary>
        public List<FormSetFormModel> Forms { get; } = new List<FormSetFormModel>();
        
        public FormSet(FormSetModel formSetModel)
        {
            this.id = formSetModel.id;
            this.name = formSetModel.name;
            this.allowPrint = formSetModel.allowPrint;
            this.viewAllPages = formSetModel.viewAllPages;
            this.allowFreeFormSignatures = formSetModel.allowFreeFormSignatures;
            this.allowSignatureSkip = formSetModel.allowSignatureSkip;
            this.useDefaultPrinter = formSetModel.useDefaultPrinter;
            this.autoComplete = formSetModel.autoComplete;
            this.appendPagesMode = formSetModel.appendPagesMode;
            this.signButtonMode = formSetModel.signButtonMode;
            this.enableRemoteSigning = formSetModel.enableRemoteSigning;
            this.oleProfile = formSetModel.oleProfile;
            this.workflowPlan = formSetModel.workflowPlan;
            // Assigns the list reference, so this instance and `formSetModel` share one `forms`
            // list; changes to it show through both.
            this.forms = formSetModel.forms;
            this.signerTypes = formSetModel.signerTypes;

            // `formSetModel.signerTypes` must not be null, or the loop throws and no FormSet is
            // built.
            foreach (var signerType in formSetModel.signerTypes)
            {
                this.DocumentSigners.Add(new DocumentSigner(signerType));
            }
        }

        public Task LoadFormsAsync()
        {
            // Runs on the thread pool. A download failure is caught below, but an exception thrown
            // by SyncForms' file write faults the returned task.
            return Task.Run(async () =>
            {
                Log.WriteEntryForMetrics(LogMetricType.LoadForms, 2, "Enter LoadForms()");

                // Get forms currently saved to folder
                List<FormSetFormModel> cachedForms = this.GetCachedForms();

                // Get list of updated forms
                List<int> updatedFormIds = this.GetUpdatedFormIds(cachedForms);

                List<FormSetFormModel> updatedForms = new List<FormSetFormModel>();
                // If the download fails, `updatedForms` stays empty, so SyncForms still prunes and
                // rewrites the cache and `Forms` ends up with the stale cached copies.
                try
                {
                    // Load updated forms
                    updatedForms = await ServerTools.GetForms(this.id, updatedFormIds);
                    Log.WriteEntryForMetrics(LogMetricType.FormsUpdated, 3, $"{updatedForms.Count} were updated");
                }
                catch (Exception ex)
                {
                    Log.WriteEntry(1, "Exception downloading updated forms: " + ex.Message);
                }

                // Sync form update with form folder and update the form list
                this.SyncForms(cachedForms, updatedForms);

                Log.WriteEntryForMetrics(LogMetricType.LoadFormsComplete, 2, "Exit LoadForms()");
            });
        }

        /// <summary>
        /// Downloads only stale key forms. Stale non-key forms keep their cached versions here and
        /// are refreshed by LoadFormsAsync.
        /// </summary>
        public Task<List<FormSetFormModel>> GetKeyForms()
        {
            return Task.Run(async () =>
            {
                Log.WriteEntry(2, "Enter GetKeyFormsAsync()");

                List<FormSetFormModel> keyForms;
                try
                {
                    // Get forms currently saved to folder
                    List<FormSetFormModel> cachedForms = this.GetCachedForms();

                    // Get list of updated forms
                    List<int> updatedFormIds = this.GetUpdatedFormIds(cachedForms);

                    // Filter out key forms that need updates - all other forms will be downloaded when signing
                    List<int> updatedKeyForms = updatedFormIds.Where(updateForm => this.forms.Any(keyForm => keyForm.keyForm && keyForm.id == updateForm)).ToList();

                    // Load updated forms
                    List<FormSetFormModel> updatedForms = await ServerTools.GetForms(this.id, updatedKeyForms);

                    // Sync form update with form folder and update the form list
                    this.SyncForms(cachedForms, updatedForms);

                    // Update key form list
                    keyForms = cachedForms.Where(f => f.keyForm).ToList();
                }
                catch (Exception ex)
                {
                    Log.WriteEntry(1, "Exception downloading key forms: " + ex.Message + ". Getting them from cache.");
                    // Re-reads the file. If the failure came after SyncForms wrote it, this picks
                    // up the new data; otherwise it returns the old cache, or an empty list when
                    // nothing was cached.
                    keyForms = GetCachedForms().Where(f => f.keyForm).ToList();
                }

                Log.WriteEntry(2, "Exit GetKeyFormsAsync()");

                return keyForms;
            });
        }

        public static FormSetFormModel CloneForm(FormSetFormModel form)
        {
            if (form == null)
                return null;

            // Deep copy by a Json.NET round trip. Only members that Json.NET serializes by default
            // carry over to the copy, and nested objects are new instances.
            return JsonConvert.DeserializeObject<FormSetFormModel>(JsonConvert.SerializeObject(form));
        }

        public void AdjustPageNumberRecognitionForSmartForms(int prependedPageCount)
        {
            foreach (var formSetForm in this.Forms)
            {
                // Page numbers of zero or less are left as they are; only positive ones are
                // shifted. Example: page 2 with 3 prepended pages becomes 5.
                if (formSetForm.pageOrderNumber > 0)
                {
                    formSetForm.pageOrderNumber += prependedPageCount;
                }
            }
        }

      private static string GetCachedFormsFilePath(int id)
      {
         // For form set id 7 this gives `formset_7_forms.json`, which holds the full forms list
         // rather than the form set record.
         return Path.Combine(EsignEnvironment.FormsPath, string.Format("formset_{0}_forms.json", id));
      }

      private static string GetCachedFormSetGroupFilePath()
      {
         return Path.Combine(EsignEnvironment.FormsPath, string.Format("formsetGroups.json"));
      }

      private static string GetCachedFormSetFilePath(int id)
        {
            // For id 7 this gives `formset_7.json`, the serialized FormSetModel record.
            return Path.Combine(EsignEnvironment.FormsPath, string.Format("formset_{0}.json", id));
        }

        public static List<FormSetGroupModel> GetCachedFormSetGroups()
        {
            Log.WriteEntry(2, "Enter GetCachedFormSetGroups()");

            List<FormSetGroupModel> cachedFormSetGroups = null;
            var path = GetCachedFormSetGroupFilePath();

            // After a server URL change, the cached groups are ignored and null is returned, the
            // same result as a missing or unreadable file.
            if (!EsignEnvironment.ServerUrlChanged)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        cachedFormSetGroups = JsonConvert.DeserializeObject<List<FormSetGroupModel>>(File.ReadAllText(path));
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(1, "Exception deserializing form set groups: " + ex.Message);
                    }
                }
                else
                {
                    Log.WriteEntry(3, "Form set groups have not been cached");
                }
            }

            Log.WriteEntry(2, "Exit GetCachedFormSetGroups()");

            return cachedFormSetGroups;
        }

        public static FormSetModel GetCachedFormSet(int id, bool forceLoad)
        {
            Log.WriteEntry(2, "Enter GetCachedFormSet()");

            FormSetModel cachedFormSet = null;
            // `forceLoad` reads the cached form set even after a server URL change.
            if (!EsignEnvironment.ServerUrlChanged || forceLoad)
            {
                string formSetFileName = GetCachedFormSetFilePath(id);

                if (File.Exists(formSetFileName))
                {
                    try
                    {
                        cachedFormSet = JsonConvert.DeserializeObject<FormSetModel>(File.ReadAllText(formSetFileName));
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(1, "Exception deserializing form set: " + ex.Message);
                    }
                }
                else
                {
                    Log.WriteEntry(3, "Form set has not been cached");
                }
            }

            Log.WriteEntry(2, "Exit GetCachedFormSet()");

            return cachedFormSet;
        }

      public static void SaveFormSetGroups(List<FormSetGroupModel> formSetGroups)
      {
         SaveFormFile(formSetGroups, GetCachedFormSetGroupFilePath());
      }

      public static void SaveFormSet(FormSetModel formSetModel)
        {
            SaveFormFile(formSetModel, GetCachedFormSetFilePath(formSetModel.id));
        }

        /// <summary>
        /// Gets the forms from the cached form set file
        /// </summary>
        /// <returns></returns>
        private List<FormSetFormModel> GetCachedForms()
        {
            // Like the other cache readers, a corrupt file is logged and read as an empty cache.
            Log.WriteEntry(2, "Enter DeserializeCachedForms()");
            var formSetFileName = GetCachedFormsFilePath(this.id);
            List<FormSetFormModel> deserializedForms = new List<FormSetFormModel>();

            // An empty result here makes GetUpdatedFormIds treat every form as updated, so all
            // forms are downloaded again.
            if (EsignEnvironment.ServerUrlChanged)
            {
                Log.WriteEntry(3, "Server URL has changed. All forms will be downloaded.");
            }
            else if (File.Exists(formSetFileName))
            {
                Log.WriteEntry(3, "Loading cached froms from: " + formSetFileName);
                try
                {
                    deserializedForms = JsonConvert.DeserializeObject<List<FormSetFormModel>>(File.ReadAllText(formSetFileName));
                }
                catch (Exception ex)
                {
                    Log.WriteEntry(1, "Exception deserializing forms: " + ex.Message);
                }
            }
            else
            {
                Log.WriteEntry(3, "Forms have not been cached.");
            }
            Log.WriteEntry(2, "Exit DeserializeCachedForms()");
            return deserializedForms;
        }

        private List<int> GetUpdatedFormIds(List<FormSetFormModel> cachedForms)
        {
            Log.WriteEntry(2, "Enter GetUpdatedFormIds()");

            List<int> updatedFormIds = new List<int>();
            if (cachedForms.Count > 0)
            {
                foreach (var form in this.forms)
                {
                    var cachedForm = cachedForms.Find(f => f.id == form.id);
                    // A form is fetched when it has no cached copy or when the server's
                    // `lastUpdated` is newer. Equal or older timestamps keep the cached copy.
                    if (cachedForm == null || form.lastUpdated > cachedForm.lastUpdated)
                    {
                        updatedFormIds.Add(form.id);
                    }
                }
            }
            else
            {
                // All forms are updated since the user doesn't have any form locally
                updatedFormIds = this.forms.Select(f => f.id).ToList();
            }

            Log.WriteEntry(2, "Exit GetUpdatedFormIds()");
            return updatedFormIds;
        }

        /// <summary>
        /// Deletes any cached form that is no longer in the form set and updates the cache file with the new forms
        /// </summary>
        /// <param name="cachedForms"></param>
        /// <param name="updatedForms"></param>
        private void SyncForms(List<FormSetFormModel> cachedForms, List<FormSetFormModel> updatedForms)
        {
            Log.WriteEntry(2, "Enter SyncForms()");

            // delete forms no longer in the form set from the cache
            for (var i = cachedForms.Count; i-- > 0;)
            {
                var cachedForm = cachedForms[i];
                // A cached form is dropped when its id is absent from the current `forms` list.
                if (this.forms.Find(f => f.id == cachedForm.id) == null)
                {
                    cachedForms.Remove(cachedForm);
                }
            }

            // Update cached forms with new/updated forms
            foreach (FormSetFormModel updatedForm in updatedForms)
            {
                // Look for updated form in cached forms
                var cachedForm = cachedForms.Find(cf => cf.id == updatedForm.id);
                // The list is searched by id for each downloaded form, so new forms are appended
                // at the end and replaced forms keep their position.
                if (cachedForm == null)
                {
                    // Form is not in the cached forms, so add it
                    cachedForms.Add(updatedForm);
                }
                else
                {
                    // Form found. Replace cached form with new/updated form
                    var currentIndex = cachedForms.IndexOf(cachedForm);
                    // Replacing at the found index preserves the cached order instead of moving
                    // the updated form to the end.
                    cachedForms[currentIndex] = updatedForm;
                }
            }

            // Update latest updated forms for the form set
            this.Forms.Clear();
            // `Forms` holds the same object instances as `cachedForms`, not copies.
            this.Forms.AddRange(cachedForms);

            // Save updated form set forms to cache
            Log.WriteEntry(3, "Serializing forms to cache...");

            // The file is rewritten even when nothing was downloaded, so that pruned forms stay
            // removed. The cache directory is created if it is missing.
            SaveFormFile(cachedForms, GetCachedFormsFilePath(this.id));

            Log.WriteEntry(3, "Serialize complete");
            Log.WriteEntry(2, "Exit SyncForms()");
        }

        public static void SyncFormSets(List<FormSetGroupModel> formSetGroups)
        {
            Log.WriteEntry(2, "Enter SyncFormSets()");

            try
            {
                // Compares the groups file on disk with the new groups, so this must run before
                // SaveFormSetGroups overwrites that file, or nothing will be deleted. After a
                // server URL change the cached groups read as null, which also deletes nothing.
                List<int> cachedFormSets = GetUniqueFormSets(GetCachedFormSetGroups());
                List<int> updatedFormSets = GetUniqueFormSets(formSetGroups);

                // Set difference: ids that were cached but appear in no new group. Ids that are
                // new are not touched here.
                var deletedFormSets = cachedFormSets.Except(updatedFormSets);

                foreach (var id in deletedFormSets)
                {
                    string formSetFile = GetCachedFormSetFilePath(id);
                    string formsFile = GetCachedFormsFilePath(id);

                    // The two files are deleted in separate try blocks, so failing to delete one
                    // does not stop the other.
                    try
                    {
                        Log.WriteEntry(3, $"Deleting cached form set {id}");
                        DeleteCachedFile(formSetFile);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(3, "Exception deleting " + formSetFile + ": " + ex.Message);
                    }

                    try
                    {
                        Log.WriteEntry(3, $"Deleting cached forms for form set {id}");
                        DeleteCachedFile(formsFile);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(3, "Exception deleting " + formsFile + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry(3, "Exception syncing form sets: " + ex.Message);
            }

            Log.WriteEntry(2, "Exit SyncFormSets()");
        }

        public static List<int> GetUniqueFormSets(List<FormSetGroupModel> formSetGroups)
        {
            List<int> uniqueFormSetIds = new List<int>();

            // Null groups give an empty list, which is how a missing or unreadable cache reaches
            // SyncFormSets.
            if (formSetGroups != null)
            {
                // Get all form set ids in groups
                foreach (var formSetGroup in formSetGroups)
                {
                    foreach (var formSet in formSetGroup.formSets)
                    {
                        // Verify id does not already exist - skip formset duplicate
                        if (!uniqueFormSetIds.Contains(formSet.id))
                        {
                            uniqueFormSetIds.Add(formSet.id);
                        }
                    }
                }
            }

            return uniqueFormSetIds;
        }

        private static void SaveFormFile(object value, string path)
        {
            string directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            // Overwrites any existing file at the path completely.
            File.WriteAllText(path, JsonConvert.SerializeObject(value));
        }

        private static void DeleteCachedFile(string path)
        {
            // A missing file is a no-op, so deleting a form set that was never cached succeeds.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
