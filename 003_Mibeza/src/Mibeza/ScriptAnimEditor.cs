/*
 * Edits the timed avatar directions of each speech part of a script through a timeline UI, either
 * inside a running experience or standalone. Standalone, Initialise loads the scenario and
 * avatars, stages the environment and seats, then builds the UI; in experience, the script and
 * staging come from the current step and the app is soft-paused. Each part keeps a list of
 * AvatarDirection entries with time codes, and currentDirectionIndex selects the one that the
 * dropdown handlers write into. UpdateUI raises updatingUI while it fills the controls, and
 * OnClipChanged must follow any part change to reset the index, seed a default direction and
 * redraw the playhead and event icons.
 */
using System;
using System.Linq;
using UnityEngine;
using Mibeza;
using Mibeza.Animation;
using Mibeza.Utility;
using System.Collections;
using Mibeza.Avatars;
using TMPro;
using UnityEngine.UI;
using Mibeza.InGameEditor;

namespace Mibeza
{
	public class ScriptAnimEditor : MonoBehaviour
	{
		[Header("Setup")]
		public GameObject setupObject;

		[Header("Camera")]
		public Transform cameraParent;

		/// <summary>
		/// Name passed to LoadAvatarAsync and LoadAndSetupUserAvatar when the user's own avatar is
		/// loaded.
		/// </summary>
		public string userAvatarName = "Jeremy_Avatar";

		public Scenario scenario;
		public Script script;
		public Staging staging;

		/// <summary>
		/// Section and part indices are read by CurrentPart only when inExperience is false; Next
		/// and Prev keep them inside the script's arrays.
		/// </summary>
		public int currentSectionIndex = 0;
		[ReadOnly]
		public int currentPartIndex = 0;
		/// <summary>
		/// Index into CurrentPart.animations; OnClipChanged resets it to 0, and AddAnimationEvent
		/// and DeleteAnimationEvent move it along with the list.
		/// </summary>
		private int currentDirectionIndex;

		private AvatarManager avatarManager;
		private EnvironmentManager environmentManager;
		private ScenarioManager scenarioManager;
		
		private CameraController cameraController;
		
		private ProgressionControls progressionControls;

		public Canvas ui;
		public Transform timelineUI;
		/// <summary>
		/// True while UpdateUI assigns dropdown and toggle values, so the On...Change handlers
		/// return early instead of writing those values back into the data.
		/// </summary>
		bool updatingUI = false;
		private Transform eventsHolder;

		[SerializeField] GameObject eventIconPrefab;

		RectTransform line;
		RectTransform head;

		public TMP_Dropdown subjectDropdown;
		public TMP_Dropdown lookatDropdown;
		public TMP_Dropdown emotionDropdown;
		public TMP_Dropdown stanceDropdown;
		public TMP_Dropdown animationDropdown;
		public Toggle attractAvatarsToggle;
		
		/// <summary>
		/// UpdatePlayhead refreshes the whole UI every frame in experience mode only while this is
		/// 0.
		/// </summary>
		public float playTime = 0f;
		/// <summary>
		/// Start offset in seconds for playback, set by MovePlayHeadOnTimeline and TimelineClicked
		/// and passed to each PlayPart call.
		/// </summary>
		public float playFromTime = 0f;

		public TMP_Text pauseText;
		
		public int debugLevel = 2;
		
		/// <summary>
		/// When true, the script, staging and current part come from the running step sequencer and
		/// AnimationManager; when false, from the serialized script and the section and part
		/// indices.
		/// </summary>
		public bool inExperience = true;

		public event Action OnReload;

        SpeechPart CurrentPart => inExperience
			? AnimationManager.Instance.currentPart
			: script.sections[currentSectionIndex].parts[currentPartIndex];

        /// <summary>
        /// Null when there is no part or no entries; callers keep currentDirectionIndex within the
        /// list.
        /// </summary>
        AvatarDirection CurrentDirection => CurrentPart == null || CurrentPart.animations == null ||
                                            CurrentPart.animations.Count == 0
			? null
			: CurrentPart.animations[currentDirectionIndex];

		/// <summary>
		/// Runs on every enable: in experience the setup is immediate, otherwise the loading
		/// coroutine starts.
		/// </summary>
		private void OnEnable()
		{
			if (inExperience)
			{
				SetupEditorInExperience();
				return;
			}

			StartCoroutine(Initialise());
		}

		/// <summary>
		/// References are resolved first because OnClipChanged reads the script and manager they
		/// supply; pausing comes last so the experience holds on the part being edited.
		/// </summary>
		public void SetupEditorInExperience()
		{
            ResolveComponentReferences();

            InitUI();
            
            OnClipChanged();
            
            PauseExperience();
		}

		public IEnumerator Initialise()
		{
			ResolveComponentReferences();

			// give time for the rest of the app to initialise, before we run this co-routine - resolves some issues with Singletons
			yield return new WaitForSeconds(1f);

			// Load the given scenario via the Scenario manager/CurrentSession
			var loadScenario = AddressablesManager.LoadScenarioAndAvatarAsync(
				scenarioManager.GetUnitInfoByID(scenario.ID));
			// Polls the load task once per frame until it finishes.
			yield return new WaitUntil(() => { return loadScenario.IsCompleted; });

			var loadAvatar = AddressablesManager.LoadAvatarAsync(userAvatarName);
			yield return new WaitUntil(() => { return loadAvatar.IsCompleted; });

			// Set the locale of the App to the given script locale
			if (script.locale != "")
			{
				ConfigManager.Set("languageCode", script.locale, ConfigManager.Layer.Volatile);
				Localisation.SetLanguage(AppSettings.CurrentLanguageCode);
			}

			// wait for some of the Singletons in the scenario manager to do their thing, then we can setup the avatar manager
			yield return new WaitForSeconds(1f);

			// if we don't match the scenario set in the CurrentSession, that means we are loading a default for the purposes of defining a script
			if (scenarioManager.CurrentScenario != scenario)
			{
				// A session is created for the scenario when the manager's current scenario is a
				// different one.
				scenarioManager.CreateCurrentSession(
					scenarioManager.GetUnitInfoByID(scenario.ID), true);
			}

			InitUI();

			// for purposes of Animation Editor, we only use single staging
			yield return SetStaging(staging);

			// Avatars are set up from the script only after staging has loaded the environment and
			// cast.
			avatarManager.SetupAvatarsFromScript(script);

			// we have to wait a frame for avatars to be set up, before we start querying them, if we want to do it straight away with below code!
			yield return null;

			// user avatar placement
			avatarManager.GetUserAvatar().PlaceInSeat(environmentManager.GetSeat(staging.userSeat, ""));

			// put the camera on top of the user position
			var seatTrans = environmentManager.GetSeat(staging.userSeat, "").transform;
			if (cameraParent)
			{
				// Places the camera 1.2 units above the user's seat, facing the way the seat
				// faces.
				cameraParent.position = seatTrans.position + Vector3.up * 1.2f;
				cameraParent.rotation = seatTrans.rotation;
			}

			// tween the camera back off to the FOVs our speaking bots dictate
			cameraController.FrameAvatarsUsingFOV(avatarManager.GetActiveAvatars(), false, 0.5f);

			// Listeners are told about the reload after avatars and camera are placed and before
			// the first part is shown.
			OnReload?.Invoke();

			OnClipChanged();

			AvatarAnimationSet.debugLevel = debugLevel;
			
			avatarManager.GetUserAvatar().SetBodyStance(Stances.Stand_Neutral);
        }

		/// <summary>
		/// Finds each control under timelineUI by its child name and hooks its selection to the
		/// matching handler below.
		/// </summary>
		private void InitUI()
		{
			// setup anim dropdown
			AnimationDropdown animDropDown = Scenegraph.GetComponentInChild<AnimationDropdown>(timelineUI.gameObject, "Animation");
			animDropDown.onSelect += OnAnimationChange;

			// setup subject dropdown
			AvatarDropdown subjectDD = Scenegraph.GetComponentInChild<AvatarDropdown>(timelineUI.gameObject, "Subject");
			subjectDD.onSelect += OnSubjectChange;

			// setup lookat dropdown
			AvatarDropdown lookatDD = Scenegraph.GetComponentInChild<AvatarDropdown>(timelineUI.gameObject, "LookAt");
			lookatDD.onSelect += OnTargetChange;

			// setup stance dropdown
			StanceDropdown stanceDD = Scenegraph.GetComponentInChild<StanceDropdown>(timelineUI.gameObject, "Stance");
			stanceDD.onSelect += OnStanceChange;

            // setup emotion dropdown
			EmotionDropdown emotionDD = Scenegraph.GetComponentInChild<EmotionDropdown>(timelineUI.gameObject, "Emotion");
			emotionDD.onSelect += OnEmotionChange;

			// setup attract avatars
			attractAvatarsToggle.onValueChanged.AddListener((value) =>
			{
				OnAttractAvatarsChange(value);
			});

			head = Scenegraph.FindInChildren(timelineUI, "Head") as RectTransform;
			eventsHolder = timelineUI.FindInChildren("Events");

			// A grey head means clicks on the timeline move the selected direction; OnHeadSelected
			// turns it white to move the playhead instead.
			head.GetComponent<Image>().color = Color.grey;
		}

		public void ResolveComponentReferences()
		{
			avatarManager = Singleton<AvatarManager>.Instance;
			environmentManager = Singleton<EnvironmentManager>.Instance;
			scenarioManager = Singleton<ScenarioManager>.Instance;
			cameraController = FindObjectOfType<CameraController>();

			if (inExperience)
			{
				var sequencer = Mibeza.Utility.Singleton<StepSequencer>.Instance;
				// Script stays null when the current step is not a WatchNode.
				script = (sequencer.CurrentStep as WatchNode)?.script;
				
				staging = Singleton<EnvironmentManager>.Instance.currentStaging;
				
				// The progression controls are found by the object name ScreenSpaceUI.
				progressionControls = GameObject.Find("ScreenSpaceUI").GetComponent<ProgressionControls>();
			}
		}

		/// <summary>
		/// With no list yet, a new one is made holding one direction with this animation; otherwise
		/// the selected direction's animation is replaced.
		/// </summary>
		public void OnAnimationChange(string animationName)
		{
			if (updatingUI) return;

			if (CurrentPart.animations == null)
			{
                CurrentPart.animations = new System.Collections.Generic.List<AvatarDirection>();
                CurrentPart.animations.Add(new AvatarDirection(animationName));
                return;
            }

			CurrentPart.animations[currentDirectionIndex].animation = animationName;
		}

		public void OnSubjectChange(string subjectName)
		{
			if (updatingUI) return;

			// With an empty list, adds a blank direction so CurrentDirection at index 0 exists
			// before the assignment.
			if (CurrentDirection == null)
				CurrentPart.animations.Add(new AvatarDirection(""));

			CurrentDirection.subject = subjectName;
		}
		public void OnTargetChange(string targetName)
		{
			if (updatingUI) return;

			if (CurrentDirection == null)
				CurrentPart.animations.Add(new AvatarDirection(""));

			CurrentDirection.lookAt = targetName;
		}
		public void OnEmotionChange(Emotions emotion)
		{
			if (updatingUI) return;
			// prevent the unassigned entry from setting emotion to neutral in the animation data
			if (emotion == Emotions.NoChange) return;
            
			if (CurrentDirection == null)
				CurrentPart.animations.Add(new AvatarDirection(""));

			CurrentDirection.emotion = emotion;
		}
		public void OnStanceChange(Stances stance)
		{
			if (updatingUI) return;
			// prevent the unassigned entry from setting stance to neutral in the animation data
			if (stance == Stances.NoChange) return;
			
			if (CurrentDirection == null)
				CurrentPart.animations.Add(new AvatarDirection(""));

			CurrentDirection.stance = stance;
		}
		/// <summary>
		/// Same pattern as the other handlers: create a blank direction if none is selected, then
		/// set the flag on it.
		/// </summary>
		public void OnAttractAvatarsChange(bool attractAvatarsAttention)
		{
			if (updatingUI) return;
			if (CurrentDirection == null)
				CurrentPart.animations.Add(new AvatarDirection(""));
			
			CurrentDirection.attractAvatarsAttention = attractAvatarsAttention;
		}

		public void OnClipChanged()
		{
			// clipLength is only updated when a clip is found; otherwise the previous part's
			// length stays.
			var clip = AnimationManager.Instance.GetAudioClipForPart(CurrentPart);
            if (clip)
			{
                clipLength = clip.length;
            }

			currentDirectionIndex = 0;

			// initialise the part if we don't have any animation info
			if (CurrentDirection == null)
			{
				AvatarDirection direction = new AvatarDirection("idle");
				direction.subject = CurrentPart.character.ToLower();
				direction.lookAt = "";
				direction.timeCode = 0f;
				if (CurrentPart.animations == null)
					CurrentPart.animations = new System.Collections.Generic.List<AvatarDirection>();
                CurrentPart.animations.Add(direction);
            }
			else
			{
				// initialise the subject if its empty
				if (CurrentDirection.subject == "")
					CurrentDirection.subject = CurrentPart.character.ToLower();
			}

			// The playhead is moved first, then the info panel and the event icons are rebuilt for
			// the new part.
			MovePlayHeadOnTimeline(0f);
            UpdateUI();
            UpdateAnimEventsOnTimeline();
        }

		/// <summary>
		/// Puts timeline clicks into playhead mode and greys every event icon so none looks
		/// selected.
		/// </summary>
		public void OnHeadSelected()
		{
			moveHead = true;

            foreach (Transform item in eventsHolder)
            {
                item.GetComponentInChildren<Image>().color = Color.grey;
            }
            head.GetComponent<Image>().color = Color.white;
        }

		float clipLength = 0f;
        /// <summary>
        /// Loads the environment only when another one is loaded, then sets up the user avatar,
        /// cast, seats and props, resets positioned items and camera locations, and plays a start
        /// camera instruction.
        /// </summary>
        protected IEnumerator SetStaging(Staging staging)
        {
			if (environmentManager.LoadedEnvironmentRef != staging.Scene)
			{
                yield return environmentManager.LoadEnvironment(staging.Scene);
            }

            SetUpUserAvatar();

			if (scenario)
			{
                // The cast is chosen for the current language code.
                Scenario.CastGroup cast = scenarioManager.CurrentScenario.GetCastGroupForLanguage(AppSettings.CurrentLanguageCode);
                Singleton<AvatarManager>.Instance.LoadCast(cast.cast, true);
            }

            SetupAvatarsFromStaging(staging);

            environmentManager.LoadAndPlaceProps(staging);

            // Reset all Items back to resting positions
            foreach (UI.PositionForUser item in FindObjectsOfType<UI.PositionForUser>()) item.SetPosition();

            FindObjectOfType<CameraLocationsManager>()?.InstantiateCameraLocationsAnimEditor();

			// Priority: staging.startCameraInstruction when not null, else the first instruction
			// of StartDirectionsScript, else the script's own assigned start instruction; it is
			// played only if assigned.
			CameraInstruction instruction = null;
            if (staging.StartDirectionsScript) { instruction = staging.StartDirectionsScript.GetFirstCameraInstruction(); }
			else if (script.startCameraInstruction.IsAssigned()) { instruction = script.startCameraInstruction; }
			if (staging.startCameraInstruction != null) { instruction = staging.startCameraInstruction; }
			if(instruction != null && instruction.IsAssigned()) { Singleton<CameraDirector>.Instance.PlayCameraInstruction(instruction); }

            yield return null;
        }

		protected void SetUpUserAvatar()
		{
			avatarManager.LoadAndSetupUserAvatar(userAvatarName);

			if (string.IsNullOrEmpty(staging.userSeat) == false)
				avatarManager.GetUserAvatar().PlaceInSeat(Singleton<EnvironmentManager>.Instance.GetSeat(staging.userSeat));
		}

		/// <summary>
		/// Avatar i goes to staging.seats[i] when that entry exists, otherwise to the seat named
		/// Seat plus i+1, for example the third cast member with two listed seats goes to Seat3.
		/// </summary>
		protected void SetupAvatarsFromStaging(Staging staging)
		{
			string[] cast = staging.Characters;

			avatarManager.RemapAvatars(staging);
			avatarManager.SetVisibleCast(cast);
			
			// then, set up the positions (now based on the data in the current staging instead of using the names defined in Environment Manager)
			for (int i = 0; i < cast.Length; i++)
			{
				Avatars.Avatar avatar = avatarManager.GetAvatar(cast[i]);
                AvatarSeat seat = null;
				
				if (staging.seats.Length > i && staging.seats != null)
				{
                    seat = environmentManager.GetSeat(staging.seats[i]);
                }
				else
				{
                    seat = environmentManager.GetSeat("Seat" + (i + 1));
                }
                avatar.PlaceInSeat(seat);

				// Standing seats get the standing stance, others the neutral seated one.
				if (seat.standingSeat)
					avatar.SetBodyStance(Stances.Stand_Neutral);
				else
					avatar.SetBodyStance(Stances.Neutral);

                avatar.Animate(AvatarAnimation.Wait, false);
			}
		}

		/// <summary>
		/// Stops playback, then advances within the section or moves to the first part of the next
		/// section; at the very last part the indices stay and the part is only refreshed.
		/// </summary>
		public void Next()
		{
			Singleton<AnimationManager>.Instance.Interrupt();

			if (currentPartIndex < script.sections[currentSectionIndex].parts.Length - 1)
				currentPartIndex++;
			else if (currentSectionIndex < script.sections.Length - 1)
			{
				currentSectionIndex++;
				currentPartIndex = 0;
			}

			OnClipChanged();
		}

		public void Prev()
		{
            Singleton<AnimationManager>.Instance.Interrupt();
            
            if (currentPartIndex > 0)
                currentPartIndex--;
			else if (currentSectionIndex > 0)
			{
				currentSectionIndex--;
				// Stepping back from a section's first part lands on the last part of the previous
				// section.
				currentPartIndex = script.sections[currentSectionIndex].parts.Length - 1;
			}

            OnClipChanged();
        }
		public void MovePlayHeadOnTimeline(float playFrom)
		{
			if (CurrentPart == null) return;

			// line is only assigned in UpdateAnimEventsOnTimeline, so until that has run this call
			// moves nothing.
			if (line == null)
				return;

			playing = false;

			Singleton<AnimationManager>.Instance.Interrupt();

            playFromTime = playFrom;

			var pos = CalcPositionAlongTimeline(line, playFromTime, CurrentPart);

			head.anchoredPosition = new Vector2(pos.x, head.anchoredPosition.y);

            // Playback is stopped, the head is placed, and AnimationManager is told the new start
            // time.
            Singleton<AnimationManager>.Instance.SetPlayTime(playFromTime);
        }

		/// <summary>
		/// Called each frame while playing; converts AnimationManager's play time into an x
		/// position and writes a timecode such as 1.2 / 4.5.
		/// </summary>
		public void UpdatePlayhead()
		{
			if (!playing) return;
			
			if (CurrentPart != null && head)
			{
				var pos = CalcPositionAlongTimeline(line, Singleton<AnimationManager>.Instance.CurrentPlayTime, CurrentPart);
				head.anchoredPosition = new Vector2(pos.x, head.anchoredPosition.y);
			}

			// update the UI with the new direction, so the Playhead appears at the right animation
			if (inExperience && playTime == 0f)
				UpdateUI();
			
			Scenegraph.GetComponentInChild<TextMeshProUGUI>(timelineUI.gameObject, "Timecode").text = $"{Singleton<AnimationManager>.Instance.CurrentPlayTime:0.0} / {clipLength:0.0}";
		}

		public void Update()
		{
			UpdatePlayhead();
		}
		
        /// <summary>
        /// Destroys the old icons and builds one per direction, placed 10 units below the line at
        /// its time code and labelled from 1.
        /// </summary>
        private void UpdateAnimEventsOnTimeline()
        {
            Mibeza.Utility.Scenegraph.DestroyChildren(eventsHolder);

            if (!line)
            {
				line = Scenegraph.FindInChildren(timelineUI, "Line") as RectTransform;
            }
            int count = 0;
            foreach (var direction in CurrentPart.animations)
            {
                // A per-iteration copy is needed because each button's closure must keep its own
                // index; capturing count would see its final value.
                int i = count;

				GameObject obj = Instantiate(eventIconPrefab);

                obj.transform.SetParent(eventsHolder);
                RectTransform instanceTransform = obj.transform as RectTransform;
				Vector2 animEventPosition = CalcPositionAlongTimeline(line, direction.timeCode, CurrentPart);
                animEventPosition.y -= 10f;
                instanceTransform.anchoredPosition = animEventPosition;

				Button butt = obj.GetComponentInChildren<Button>();

				if (butt)
				{
					butt.onClick.AddListener(() =>
					{
						SetCurrentDirectionIndex(i);

						head.GetComponent<Image>().color = Color.grey;
						// Selecting an event greys the head and returns clicks to editing that
						// event's time.
						moveHead = false;
					});

					obj.GetComponentInChildren<TextMeshProUGUI>().text = (i + 1).ToString();

                    // highlight the anim events that we're not using
                    if (count != currentDirectionIndex)
                    {
                        obj.GetComponentInChildren<Image>().color = Color.grey;
                    }
                }
                count++;
            }
        }

        /// <summary>
        /// Maps time to x as width times time over clipLength, for example width 400, clip 8 s,
        /// time 2 s gives 100; a zero clip length returns zero and avoids dividing by zero.
        /// </summary>
        public Vector2 CalcPositionAlongTimeline(RectTransform holder, float time, SpeechPart part)
		{
			if (clipLength == 0f)
				return Vector2.zero;

			float length = clipLength;

			float dist = time / length;

			return new Vector2(holder.rect.width * dist, 0f);
		}

		/// <summary>
		/// Fills an empty subject with the speaking character before the UI is refreshed.
		/// </summary>
		public void SetCurrentDirectionIndex(int i)
		{
			currentDirectionIndex = i;

			if (CurrentDirection.subject == "")
				CurrentDirection.subject = CurrentPart.character.ToLower();
            
			UpdateUI();
            UpdateAnimEventsOnTimeline();
        }

		public void DeleteAnimationEvent()
		{
			if (CurrentPart.animations.Count > 1) // ensure we can't delete the last item, since the logic doesn't always allow us to create more
			{
                CurrentPart.animations.Remove(CurrentDirection);
                // Keeps the index valid after removal, for example removing index 2 of 3 entries
                // selects index 1; removing index 0 keeps 0, which is now the former second entry.
                if (currentDirectionIndex > 0)
                    currentDirectionIndex--;
                UpdateUI();
                UpdateAnimEventsOnTimeline();
            }
		}
		
		/// <summary>
		/// Needs at least one direction, since CurrentDirection is read; the new event is inserted
		/// after the selected one and becomes selected.
		/// </summary>
		public void AddAnimationEvent()
		{
            AvatarDirection direction = new AvatarDirection("idle");

            // work out new time for this animation event
            float newTime = 0f;
            // After the last event the new time is halfway to the clip end, for example 2 s in a 6
            // s clip gives 4 s; otherwise halfway to the next event, for example 1 s and 3 s give
            // 2 s.
            if (currentDirectionIndex == CurrentPart.animations.Count - 1)
            {
                newTime = (CurrentDirection.timeCode + clipLength) * 0.5f;
            }
            else
            {
                newTime = (CurrentDirection.timeCode + CurrentPart.animations[currentDirectionIndex + 1].timeCode) * 0.5f;
            }

            direction.subject = CurrentPart.character.ToLower();
            direction.timeCode = newTime;
            direction.attractAvatarsAttention = false;
			
			// moved insert after assignments, to avoid OnChange stuff being called by dropdown's OnValueChanged
			currentDirectionIndex++;
			CurrentPart.animations.Insert(currentDirectionIndex, direction);
            
			UpdateUI();
            UpdateAnimEventsOnTimeline();
        }

		/// <summary>
		/// Fills the part and animation info panels, the index label such as 2/5, and the editing
		/// controls for the selected direction.
		/// </summary>
		public void UpdateUI()
		{
			var content = Scenegraph.FindInChildren(ui.transform, "PartInfoText");
			var part = CurrentPart;
			var info = (part.id + "\n");
			var clip = AnimationManager.Instance.GetAudioClipForPart(part);
			
			if(!clip)
				Debug.LogError("Cannot find audioClip " + part.id);

			info += (clip ? clip.length : 0f) + " secs\n";
			info += (part.character + ": " + part.transcript + "\n");
            content.GetComponent<TextMeshProUGUI>().text = info;

			content = Scenegraph.FindInChildren(ui.transform, "AnimInfoText");
			info = "CLIP: " + (AvatarAnimationSet.lastUsedAnimation != null ? AvatarAnimationSet.lastUsedAnimation.clip.name : "--empty--");
			if (AvatarAnimationSet.lastUsedAnimation != null)
				info += "\n" + AvatarAnimationSet.lastUsedAnimation.clip.length + " secs\n";
			content.GetComponent<TextMeshProUGUI>().text = info;

			// update UI
			updatingUI = true;

			Scenegraph.GetComponentInChild<TextMeshProUGUI>(timelineUI.gameObject, "Index").text = $"{currentDirectionIndex + 1}/{CurrentPart.animations.Count}";

			bool valid = CurrentDirection != null;
			subjectDropdown.interactable = valid;
			lookatDropdown.interactable = valid;
			emotionDropdown.interactable = valid;
			stanceDropdown.interactable = valid;
            animationDropdown.interactable = valid;

			if (valid)
            {
				// Options are matched by text, and emotions and stances by enum name; FindIndex
				// gives -1 when no option matches.
				subjectDropdown.value = subjectDropdown.options.FindIndex(option => option.text == CurrentDirection.subject);
				lookatDropdown.value = lookatDropdown.options.FindIndex(option => option.text == CurrentDirection.lookAt);
				emotionDropdown.value = emotionDropdown.options.FindIndex(option => option.text == Enum.GetName(typeof(Emotions), CurrentDirection.emotion));
				stanceDropdown.value = stanceDropdown.options.FindIndex(option => option.text == Enum.GetName(typeof(Stances), CurrentDirection.stance));
				animationDropdown.value = animationDropdown.options.FindIndex(option => option.text == CurrentDirection.animation);
                attractAvatarsToggle.isOn = CurrentDirection.attractAvatarsAttention;
            } 
			updatingUI = false;
		}

		bool moveHead = false;

		/// <summary>
		/// Uses the selected object as the timeline rectangle and the pointer position from the
		/// input module to find where it was clicked.
		/// </summary>
		public void TimelineClicked()
		{
			RectTransform transform = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform as RectTransform;
			Vector2 localpos;

			var pos = UnityEngine.EventSystems.EventSystem.current.GetComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>().point.action.ReadValue<Vector2>();
			RectTransformUtility.ScreenPointToLocalPointInRectangle(transform, pos, null, out localpos);

			// Adding half the size turns a centre-relative local point into a distance from the
			// left edge when the pivot is centred.
			localpos = localpos + transform.sizeDelta / 2;

			if (moveHead)
			{
				// Time is rounded to a tenth of a second, for example clip 10 s, width 500, x 123
				// gives 2.46, then 2.5.
				playFromTime = Mathf.Round((clipLength * localpos.x) / transform.rect.width * 10) / 10;
				MovePlayHeadOnTimeline(playFromTime);
				return;
			}
			else
			{
				// Work out time of the timeline, round to nearest 10th of a sec
				CurrentDirection.timeCode = Mathf.Round((clipLength * localpos.x) / transform.rect.width * 10) / 10;
				// Times under 0.2 s snap to 0 so an event can sit at the very start.
				if (CurrentDirection.timeCode < 0.2f)
					CurrentDirection.timeCode = 0f;
			}



			UpdateAnimEventsOnTimeline();
		}

		/// <summary>
		/// Waits one frame before playing the part from playFromTime and clears playing when it
		/// ends.
		/// </summary>
		private IEnumerator DelayedPlayPart(SpeechPart part)
		{
			playing = true;
			yield return null;

			yield return Singleton<AnimationManager>.Instance.PlayPart(part, true, null, playFromTime, false);
			
			playing = false;
		}

		bool playing = false;

        /// <summary>
        /// Acts as a toggle: while playing it interrupts and stops every coroutine on this
        /// behaviour; otherwise it plays from the current part to the end of its section.
        /// </summary>
        public void PlayParts()
        {
            if (playing)
            {
                Singleton<AnimationManager>.Instance.Interrupt();
                StopAllCoroutines();
                playing = false;
                return;
            }
            playing = true;
            StartCoroutine(PlayPartsCR());
        }
        
        public IEnumerator PlayPartsCR()
		{
			yield return null;

			playing = true;

            Invoke("UpdateUI", 0.1f);

            var section = script.sections[currentSectionIndex];
			for (int i = currentPartIndex; i < section.parts.Length; i++)
			{
				var part = section.parts[i];

				// Every part in the run starts at the same playFromTime offset.
				yield return Singleton<AnimationManager>.Instance.PlayPart(part, true, null, playFromTime, false);

				yield return null;
            }

			playing = false;
		}

		/// <summary>
		/// Stops any running playback first, then plays only the current part, refreshing the UI
		/// 0.1 s later.
		/// </summary>
		public void PlayPart()
		{
			if (playing)
			{
				Singleton<AnimationManager>.Instance.Interrupt();
				StopAllCoroutines();
				playing = false;
			}

			var section = script.sections[currentSectionIndex];

			if (section == null)
				Debug.LogError("Invalid section");

            var part = section.parts[currentPartIndex];

			StartCoroutine(DelayedPlayPart(part));

			Invoke("UpdateUI", 0.1f);
        }

        /// <summary>
        /// Toggles between the soft-paused and running states using the app-wide flag.
        /// </summary>
        public void Press_PlayStateButton()
		{
			if (AppSettings.SoftPaused)
			{
                PlayExperience();
                return;
            }
			
            PauseExperience();
        }

		public void PauseExperience()
		{
			TogglePause(true);
            pauseText.text = "Play";
        }

		public void PlayExperience()
		{
            TogglePause(false);
            pauseText.text = "Pause";
        }

		/// <summary>
		/// Sends the step forward, refreshes the editor, and pauses again 0.1 s later.
		/// </summary>
		public void Press_NextButton()
		{
			progressionControls.GenerateEvent(ProgressionControls.ControlEvent.FastForward);
			OnClipChanged();
            Invoke(nameof(PauseExperience), 0.1f);
        }

		public void Press_PreviousButton()
		{
            progressionControls.GenerateEvent(ProgressionControls.ControlEvent.Rewind);
			OnClipChanged();
            Invoke(nameof(PauseExperience), 0.1f);
        }
        
		/// <summary>
		/// Sets the app-wide soft pause flag and notifies each active MonoBehaviour that implements
		/// IPausable.
		/// </summary>
		private void TogglePause(bool paused)
		{
			AppSettings.SoftPaused = paused;
			
			foreach (var obj in FindObjectsOfType<MonoBehaviour>().OfType<IPausable>())
				obj.OnSoftPauseStateChange(paused);
		}
		
        public void ForceSaveAnimationOnDisc()
		{
		}

        /// <summary>
        /// Unloads avatars, clears the session state, hides this editor's parent and shows the
        /// setup object again.
        /// </summary>
        public void Exit()
        {
			avatarManager.UnloadAll();

			scenarioManager.currentSession.ClearAllState();
			
            transform.parent.gameObject.SetActive(false);
            setupObject.SetActive(true);
        }
    }
}
