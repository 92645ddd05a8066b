/*
 * Runs the class pre-join flow against the licensing service: fetch the class, let the user pick a
 * learner, self-enrol or join as a guest, then join the class and load that user's profile. Each
 * request is a RestClient promise whose callbacks set a local complete flag, and the async method
 * polls that flag about every millisecond. Failures log a warning, set the LicenseManager status
 * to Unknown and mark classPreJoinComplete. JoinClass is the shared last step for each of the
 * three join choices; the self-enrol and guest branches start it after their own request succeeds.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

using Proyecto26;

using Mibeza.Utility;

namespace Mibeza {

	public class ClassAPICallHandler {

		/// <summary>
		/// The wait ends when a dialog callback or the Catch sets complete; the flag is shared by
		/// the selection and input callbacks, so the self-enrol branch keeps the wait open until
		/// its form is answered.
		/// </summary>
		public static async Task HandlePreJoinClass() {
			bool complete = false;
			// The class fetch and the guest add send the device sessiontoken header; join,
			// self-enrol and guest creation send only apikey and appBundleVersion.
			var reqSettings = new RequestHelper {
				Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, GetClassData.Url(LicenseManager.classSettings.classID)),
				Headers = new System.Collections.Generic.Dictionary<string, string> {
						{ "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
						{ "sessiontoken", AppSettings.Persistent.deviceSessionToken },
						{ "appBundleVersion", BuildInfo.BUNDLE_VERSION }
					}
			};
			RestClient.Get<ClassDataResponse>(reqSettings).Then(response => {

				// Sorts the learners by name, No requirement from the API itself,
				// This is done in affect to mirror the cloud, which auto alphabetises the learner
				// list for presetation.
				response.classLearners = response.classLearners.OrderBy(learner => learner.displayName).ToArray();
				// learnerNames keeps the sorted order, so a dialog index maps straight onto
				// classLearners.
				string[] learnerNames = new string[response.classLearners.Count()];
				for (int i = 0; i < response.classLearners.Length; i++) {
					learnerNames[i] = response.classLearners[i].displayName;
				}

				// Guests need both the local allowGuests config, which is off by default, and the
				// class's own flag.
				var allowGuests = ConfigManager.GetBool("allowGuests", false) && response.allowGuestJoin;
				var allowSelfRegister = response.allowSelfRegistration;

				var prefix = "dialog/preJoinClass";

				var learners = learnerNames != null && learnerNames.Length > 0 ? "learners" : "noLearners";
				var enrol = "";
				// E.g. guests allowed but no self-registration gives enrol "guest"; with learners
				// present, the key is dialog/preJoinClass/description/learners/guest.
				if (allowGuests && allowSelfRegister) enrol = "all";
				else if (allowGuests) enrol = "guest";
				else if (allowSelfRegister) enrol = "self";
				else enrol = "none";

				// With nobody to pick and no way to enrol, the dialog is skipped and NoClassAccess
				// is set.
				if(learners == "noLearners" && !allowGuests && !allowSelfRegister){
					LicenseManager.Instance.SetStatus(LicenseManager.ErrorCodes.NoClassAccess);
					LicenseManager.Instance.classPreJoinComplete = true;
					return;
				}

				var descriptionKey = prefix + "/description/" + learners + "/generic";
				var enrolKey = prefix + "/description/" + learners + "/" + enrol;
				var description = Localisation.GetText(descriptionKey, true) + "\n\n" + Localisation.GetText(enrolKey, true);

				// The self-register and guest buttons get null labels when their option is off.
				var popupOptions = new CommonUIManager.PopupOptions("", description, Localisation.GetText("SUBMIT", true), allowSelfRegister ? Localisation.GetText(prefix + "/enterName", true) : null, allowGuests ? Localisation.GetText(prefix + "/guest", true) : null);

				// Declared first so the callback can read the selection from the dialog it belongs
				// to.
				SelectionUI selectionUI = null;
				selectionUI = CommonUIManager.Instance.Show(CommonUIManager.UIType.Selection, popupOptions, learnerNames,
					index => {
						switch (index) {
							// Index 0 joins the selected learner, 1 opens the self-enrolment form,
							// 2 enrols a guest; any other index just ends the wait.
							case 0:
								// The selected value is used as an index into the sorted
								// classLearners.
								var name = selectionUI.GetSelected();
								JoinClass(response.classLearners[name].id);
								complete = true;
								break;
							case 1:
								var prefixSelfRegistration = "dialog/enrolClass";
								var popupOptionsSelfRegistration = new CommonUIManager.PopupOptions("", Localisation.GetText(prefixSelfRegistration + "/description", true), Localisation.GetText("SUBMIT", true), Localisation.GetText("CANCEL", true), "");
								// The two fields, name then email, come back in the same order
								// from GetInputFieldValue.
								var inputFieldNames = new string[2] { Localisation.GetText(prefixSelfRegistration + "/name", true), Localisation.GetText(prefixSelfRegistration + "/email", true) };
								var validationTypes = new TMPro.TMP_InputField.CharacterValidation[2] { TMPro.TMP_InputField.CharacterValidation.Name, TMPro.TMP_InputField.CharacterValidation.EmailAddress };
								UserInputUI userInputUI = null;
								userInputUI = CommonUIManager.Instance.Show(CommonUIManager.UIType.UserInput, popupOptionsSelfRegistration, inputFieldNames, validationTypes,
								index2 => {
									switch (index2) {
										case 0:
											var inputFieldValues = userInputUI.GetInputFieldValue();
											// Started without awaiting; its own requests finish
											// after this dialog closes.
											ClassSelfEnrolUser(response, inputFieldValues[0], inputFieldValues[1]);
											complete = true;
											break;
										case 1:
											// Cancelling restarts the flow with a fresh fetch and
											// dialog; this call's wait ends while the new one runs
											// unawaited.
											HandlePreJoinClass();
											complete = true;
											break;
										default:
											complete = true;
											break;
									}
								}, null, null, false);
								break;
							case 2:
								// Enrol Guest
								ClassGuestUserEnrol();
								complete = true;
								break;
							default:
								complete = true;
								break;
						}
					}, null, null, false
				);

			}).Catch(ex => {
				complete = true;
				LicenseManager.Instance.classPreJoinComplete = true;
				// The response body is added only when the error is a RequestException.
				Debug.LogWarning("Failed to retrieve the class data: " + ex.Message + " => " + (ex as RequestException)?.Response);
				LicenseManager.Instance.SetStatus(LicenseManager.ErrorCodes.Unknown);
			});
			// Polls the flag set by the callbacks; Task.Delay(1) yields between checks instead of
			// blocking the thread.
			while (!complete) {
				await Task.Delay(1);
			}
		}

		/// <summary>
		/// async void, so callers can't await it; its wait only keeps this method alive until the
		/// request settles.
		/// </summary>
		private static async void JoinClass(string learnerID) {
			bool complete = false;
			var reqSettings = new RequestHelper {
				Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, PostJoinClass.Url()),
				Headers = new System.Collections.Generic.Dictionary<string, string> {
						{ "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
						{ "appBundleVersion", BuildInfo.BUNDLE_VERSION }
					},
				Body = new PostJoinClass {
					code = Utility.Singleton<LicenseManager>.Instance.code,
					deviceType = AppSettings.Platform.ToString(),
					uniqueHardwareID = SystemInfo.deviceUniqueIdentifier,
					classLearner = learnerID,
					account = AppSettings.Persistent.accountID
				}
			};
			RestClient.Post<AppLoginResponse>(reqSettings).Then(joinClassResponse => {
				UserProfileManager userProfileManager = UserProfileManager.Instance;
				// Content list precedence is moduleSelection, then modules, then the raw content
				// string; e.g. moduleSelection ["a","b"] gives "a,b".
				string modules = joinClassResponse.moduleSelection != null ? string.Join(",", joinClassResponse.moduleSelection.ToArray()) :
					(joinClassResponse.modules != null ? string.Join(",", joinClassResponse.modules.ToArray()) : joinClassResponse.content);

				// The session settings are filled in and saved only once the enrolled profile has
				// loaded.
				userProfileManager.LoadEnrolledUserProfile(joinClassResponse.user, joinClassResponse.userName, s => {
					UserProfile userProfile = userProfileManager.userProfile;
					userProfile.userSessionConfig.SetAvailableContent( modules);
					userProfile.userSessionConfig.classLearnerId = joinClassResponse.classLearner ?? "";
					userProfile.userSessionConfig.className = joinClassResponse.name ?? "";
					userProfile.userSessionConfig.dataSharing = joinClassResponse.dataSharing;
					userProfileManager.Save();
				});

				// Set straight after starting the profile load, without waiting for its callback.
				LicenseManager.Instance.classPreJoinComplete = true;
				complete = true;
				
			}).Catch(ex => {
				complete = true;
				LicenseManager.Instance.classPreJoinComplete = true;
				Debug.LogWarning("Failed to join class: " + ex.Message + " => " + (ex as RequestException)?.Response);
				LicenseManager.Instance.SetStatus(LicenseManager.ErrorCodes.Unknown);
			});
			while (!complete) {
				await Task.Delay(1);
			}
		}

		/// <summary>
		/// Registers the current profile, the guest just created, in the class and joins it with
		/// the first ID returned.
		/// </summary>
		private static async Task AddGuestToClass() {
			bool complete = false;
			var reqSettings = new RequestHelper {
				Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, Mibeza.AddGuestToClass.Url(LicenseManager.classSettings.classID)),
				Headers = new System.Collections.Generic.Dictionary<string, string> {
						{ "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
						{ "sessiontoken", AppSettings.Persistent.deviceSessionToken },
						{ "appBundleVersion", BuildInfo.BUNDLE_VERSION }
					},
				Body = new Mibeza.AddGuestToClass {
					users = new string[] { UserProfileManager.Instance.userProfile.ID }

				}
			};
			RestClient.Post<AddGuestToClassResponse>(reqSettings).Then(response => {
				JoinClass(response.ids[0]);
				complete = true;
			}).Catch(ex => {
				complete = true;
				LicenseManager.Instance.classPreJoinComplete = true;
				Debug.LogWarning("Failed to add learner to class: " + ex.Message + " => " + (ex as RequestException)?.Response);
				LicenseManager.Instance.SetStatus(LicenseManager.ErrorCodes.Unknown);
			});
			while (!complete) {
				await Task.Delay(1);
			}
		}


		/// <summary>
		/// Posts name, email and the class's enrolmentKey, then joins with the classLearnerID the
		/// service returns.
		/// </summary>
		private static async Task ClassSelfEnrolUser(ClassDataResponse response, string name, string email){
			bool complete = false;
			var classReqSettings = new RequestHelper {
				Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, PostClassEnrol.Url(LicenseManager.classSettings.classID)),
				Headers = new System.Collections.Generic.Dictionary<string, string> {
						{ "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
						{ "appBundleVersion", BuildInfo.BUNDLE_VERSION }
					},
				Body = new PostClassEnrol {
					name = name,
					email = email,
					key = response.enrolmentKey
				}
			};
			RestClient.Post<ClassEnrolResponse>(classReqSettings).Then(classEnrolResponse => {
				JoinClass(classEnrolResponse.classLearnerID);
				complete = true;
			}).Catch(ex => {
				complete = true;
				LicenseManager.Instance.classPreJoinComplete = true;
				Debug.LogWarning("Failed to self enrol to class: " + ex.Message + " => " + (ex as RequestException)?.Response);
				LicenseManager.Instance.SetStatus(LicenseManager.ErrorCodes.Unknown);
			});
			while (!complete) {
				await Task.Delay(1);
			}
		}

		/// <summary>
		/// Guest creation has to finish first, since AddGuestToClass sends the ID of the profile it
		/// creates.
		/// </summary>
		private static async Task ClassGuestUserEnrol() {
			await CreateGuestUser_Async();
			await AddGuestToClass();
		}

		private static async Task CreateGuestUser_Async() {
			bool complete = false;

			// Offline, this sets Connection and returns at once, with no request and no
			// classPreJoinComplete.
			if (!AppSettings.Features.Internet) {
				LicenseManager.Instance.SetStatus( LicenseManager.ErrorCodes.Connection);
				return;
			}

			var reqSettings = new RequestHelper {
				Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, CreateGuestUserRequest.Url()),
				Headers = new System.Collections.Generic.Dictionary<string, string> {
					{ "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
					{ "appBundleVersion", BuildInfo.BUNDLE_VERSION }
				},
				Body = new CreateGuestUserRequest {
					uniqueHardwareID = SystemInfo.deviceUniqueIdentifier,
					deviceType = AppSettings.Platform.ToString(),
					account = AppSettings.Persistent.accountID
				}
			};
			RestClient.Post<CreateGuestUserResponse>(reqSettings).Then(response => {

				// Resets the profile manager before the guest profile is built from the response
				// user and name.
				UserProfileManager.Instance.Reset();
				UserProfileManager.Instance.CreateGuestUserProfile(response.user, response.userName);

				/* NON ASYNC CODE - once user profile created, set content tracker class id so that tracking can be sent */
				Content.ContentTracker.ClassID = LicenseManager.classSettings.classID;
				AppSettings.ClearLocalOperationMode();
				UserProfileManager.Instance.userProfile.userSessionConfig.SetAvailableContent(LicenseManager.classSettings.classModuleContent);
				/* NON ASYNC CODE COMPLETE */

				LicenseManager.Instance.SetStatus(LicenseManager.ErrorCodes.OK);

				// Status OK is set here; classPreJoinComplete is left for the later JoinClass.
				complete = true;
			}).Catch(ex => {
				complete = true;
				LicenseManager.Instance.classPreJoinComplete = true;
				Debug.LogWarning("Create Guest User failed: " + ex.Message + " => " + (ex as RequestException)?.Response);
				LicenseManager.Instance.SetStatus( LicenseManager.ErrorCodes.Unknown);
			});
			while (!complete) {
				await Task.Delay(1);
			}
		}
	}
}
