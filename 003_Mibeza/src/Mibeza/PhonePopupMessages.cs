/*
 * Turns one section of a dialogue script into a phone-style chat and plays it one message at a
 * time. StartConversation rebuilds the messages list from the section, adds a send button and
 * shows the first message, then waits until conversationComplete is set. Each message runs in its
 * own ShowMessage coroutine. A received message chains straight into the next one, while a sent
 * message reveals the button, and the chat only moves on when the player presses it.
 * currentMessage is the shared cursor that ShowNextMessage advances, and ResetMessages puts it and
 * the spawned bubbles back to the starting state.
 */
using System.Collections;
using System.Collections.Generic;
using Mibeza.Audio;
using Mibeza.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    public class PhonePopupMessages : MonoBehaviour
    {
        [Header("Set via node")]
        [ReadOnly]
        public Script script;
        [ReadOnly]
        public string sectionToPlay;
        [ReadOnly]
        public string localisationID;

        [Header("Set via Insepctor")]
        public ScrollRect scrollRect;
        public Transform conversationButtonParent;
        public GameObject sendButtonPrefab;
        /// <summary>
        /// Given to the newest bubble's background when send is pressed; that bubble's text also
        /// turns black.
        /// </summary>
        public Color messageSentColor;

        [Header("Message Info")]
        public Transform messageParent;
        public GameObject sendMessagePrefab;
        public GameObject receiveMessagePrefab;
        public GameObject typingMessagePrefab;

        /// <summary>
        /// Cleared and refilled from the script on every StartConversation, so entries set in the
        /// Inspector are replaced.
        /// </summary>
        public List<MessageFlow> messages = new List<MessageFlow>();
        [System.Serializable]
        public class MessageFlow
        {
            /// <summary>
            /// Holds the text already returned by Localisation.GetText for the part's transcript,
            /// not a key; it is written into the bubble as it is.
            /// </summary>
            public string messageLocPrefix;

            public MessageType messageType;
            public bool showTypingMessage;
            /// <summary>
            /// Taken from the part's overlapTime; a received message waits this long both before
            /// and after its bubble appears.
            /// </summary>
            public float delay;

            public Sprite avatarImage;
            public string characaterName;
        }

        public bool conversationComplete;

        /// <summary>
        /// Starts at -1 so that the first ShowNextMessage call lands on index 0.
        /// </summary>
        private int currentMessage = -1;
        private GameObject sendButton;

        //Managers
        private Avatars.AvatarManager avatarManager;
        private Mibeza.ScenarioManager scenarioManager;

        //Consts
        private const string AVATAR_IMAGE = "AvatarImage";
        public const string NAME_TEXT = "Name";
        public const string MESSAGE_TEXT = "message";
        /// <summary>
        /// Compared with the lower-cased character name, so "User" also counts as the player.
        /// </summary>
        public const string USER_NAME = "user";

        public enum MessageType { Send, Recieve };

        /// <summary>
        /// Caches the managers that CreateMessagesFromScript uses. If a conversation is built
        /// before this runs, the avatar lookups throw inside its try block and every image stays
        /// null.
        /// </summary>
        public void Start()
        {
            //Get avatarImageManager
            this.avatarManager = Singleton<Avatars.AvatarManager>.Instance;

            //Get scenarioManager
            this.scenarioManager = Singleton<Mibeza.ScenarioManager>.Instance;
        }

        /// <summary>
        /// The button is created before the messages are built, so an empty section ends at once
        /// and ShowNextMessage can still hide it.
        /// </summary>
        public IEnumerator StartConversation()
        {
            SetUpSendButton();
            CreateMessagesFromScript();
            ShowNextMessage();

   
            GetComponent<UIWindow>()?.SetupUIElements();
            // Control returns to the caller only after the cursor passes the last message, which
            // for sent messages needs a press of the send button.
            yield return new WaitUntil(() => conversationComplete);
        }

        /// <summary>
        /// With 3 messages, the fourth call makes currentMessage 3, which is not below the count,
        /// so the button is hidden and conversationComplete becomes true.
        /// </summary>
        public void ShowNextMessage()
        {
            currentMessage++;

            //End conversation
            if (currentMessage >= messages.Count)
            {
                if (sendButton != null)
                {
                    sendButton.SetActive(false);
                }

                this.conversationComplete = true;

                return;
            }

            //Display next message
            StartCoroutine(ShowMessage(messages[currentMessage]));
        }

        private IEnumerator ShowMessage(MessageFlow message)
        {
            // The button area stays hidden while a message animates and only comes back after a
            // sent message.
            conversationButtonParent.gameObject.SetActive(false);

            if (message.delay > 0)
            {
                yield return new WaitForSeconds(message.delay);
            }

            // The typing bubble is shown only for received messages.
            if (message.messageType == MessageType.Recieve && message.showTypingMessage)
            {
                // Fixed timings of a 2 s pause, 2 s of typing and 1 s after it. For a received
                // part with overlapTime 1.5, the bubble appears after 1.5 + 2 + 2 + 1 = 6.5 s, and
                // the next message starts 1.5 s later.
                yield return new WaitForSeconds(2f);

                GameObject typingMessage = SpawnMessagePrefab(message, true);

                yield return new WaitForSeconds(2f);

                Destroy(typingMessage);

                MoveToBottom();

                yield return new WaitForSeconds(1f);
            }


            // With delay 0 and no typing bubble, this runs before the first yield, inside the
            // StartCoroutine call itself.
            SpawnMessagePrefab(message);

            if (message.messageType == MessageType.Recieve)
            {
                if (AudioController.Instance != null)
                {
                    AudioController.Instance.PlayUI(UISounds.TextMessage);
                }

                yield return new WaitForSeconds(message.delay);

                // Received messages advance on their own, so the chain stops only at a sent
                // message or at the end of the list.
                ShowNextMessage();
            }

            if (message.messageType == MessageType.Send)
            {
                // The sent bubble has already appeared without any input; the button shows 1 s
                // later, and pressing it advances.
                yield return new WaitForSeconds(1f);
                conversationButtonParent.gameObject.SetActive(true);
            }
        }

        private GameObject SpawnMessagePrefab(MessageFlow message, bool isTyping = false)
        {
            // The typing bubble always uses typingMessagePrefab; otherwise GetMessagePrefab picks
            // the send or receive prefab.
            GameObject messagePrefab = Instantiate(isTyping ? typingMessagePrefab : GetMessagePrefab(message), messageParent);
            messagePrefab.Find(MESSAGE_TEXT).GetComponent<TMP_Text>().text = isTyping ? "Typing..." : message.messageLocPrefix;

            if (message.avatarImage != null)
            {
                messagePrefab.transform.FindInChildren(AVATAR_IMAGE).GetComponent<Image>().sprite = message.avatarImage;
            }

            // Each prefab, the typing one included, needs a child named by MESSAGE_TEXT and a
            // descendant named by NAME_TEXT.
            messagePrefab.transform.FindInChildren(NAME_TEXT).GetComponent<TMP_Text>().text = message.characaterName;

            MoveToBottom();
            messagePrefab.Find(MESSAGE_TEXT).GetComponent<TMP_Text>().ForceMeshUpdate();

            return messagePrefab;
        }

        /// <summary>
        /// Forces a layout pass so the content size includes the new bubble, then tweens the view
        /// to the bottom (normalized position 0) over 1 s at constant speed.
        /// </summary>
        private void MoveToBottom()
        {
            Canvas.ForceUpdateCanvases();

            //Move to the bottom
            scrollRect.DOVerticalNormalizedPos(0, 1f).SetEase(Ease.Linear);
        }

        private GameObject GetMessagePrefab(MessageFlow message)
        {
            switch (message.messageType)
            {
                case MessageType.Send:
                    return sendMessagePrefab;
                case MessageType.Recieve:
                    return receiveMessagePrefab;
                default:
                    return null;
            }
        }

        private void SetUpSendButton()
        {
            sendButton = Instantiate(sendButtonPrefab, conversationButtonParent);
            sendButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Highlighting must come first. If the next message has no delay and no typing
                // bubble, ShowNextMessage spawns it at once, and it would become the last child.
                HighlightLastMessage();
                ShowNextMessage();
                AudioController.Instance.PlayUI(UISounds.Appear);
            });

            sendButton.GetComponentInChildren<TMP_Text>().text = Localisation.GetText($"{localisationID}/button/send");
        }

        /// <summary>
        /// Each part becomes one MessageFlow. A "user" part becomes a Send message with the
        /// player's image and no typing bubble. Any other part becomes a Recieve message with the
        /// character's image and a typing bubble only when overlapTime is above 0.
        /// </summary>
        private void CreateMessagesFromScript()
        {
            messages.Clear();

            var scriptSection = script.GetSectionUsingID(sectionToPlay);
            foreach (var speechPart in scriptSection.parts)
            {
                //Set up avatar images
                Sprite userImage = null;
                Sprite characterImage = null;

                // Any exception here is logged and the images stay null, so the prefab keeps its
                // own default sprite.
                try
                {
                    // The player's image is resolved for every part, even those spoken by other
                    // characters.
                    if (avatarManager.avatarBank.GetAvatarInfoByID(Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName()) != null)
                        userImage = avatarManager.avatarBank.GetAvatarInfoByID(Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName()).closeupImage;

                    // The lower-cased character name maps to an avatar bank ID through the current
                    // scenario, then to that avatar's close-up image; a null at either step leaves
                    // the image null.
                    if (scenarioManager.CurrentScenario.GetAvatarBankIDViaCharacterName(speechPart.character.ToLower()) != null)
                        if (avatarManager.avatarBank.GetAvatarInfoByID(scenarioManager.CurrentScenario.GetAvatarBankIDViaCharacterName(speechPart.character.ToLower())) != null)
                            characterImage = avatarManager.avatarBank.GetAvatarInfoByID(scenarioManager.CurrentScenario.GetAvatarBankIDViaCharacterName(speechPart.character.ToLower())).closeupImage;
                }
                catch(System.Exception e)
                {
                    Debug.LogError("Error getting avatar image for the phone popup will use default: " + e);
                }

                // Player parts are labelled "You". A non-empty "{transcript}/header" text
                // overrides the label for any speaker, the player included.
                string characterName =  speechPart.character.ToLower().Equals(USER_NAME) ? "You" : speechPart.character;
                
                if (!string.IsNullOrEmpty(Localisation.GetText($"{speechPart.transcript}/header")))
                {
                    characterName = Localisation.GetText($"{speechPart.transcript}/header");
                }

                //Create new temp message
                var tempMessage = new MessageFlow()
                {
                    //Message
                    messageLocPrefix = Localisation.GetText(speechPart.transcript),

                    showTypingMessage = speechPart.character.ToLower().Equals(USER_NAME) ? false : (speechPart.overlapTime > 0 ? true : false),

                    //Delay
                    delay = speechPart.overlapTime,

                    //Type
                    messageType = (speechPart.character.ToLower().Equals(USER_NAME) ? MessageType.Send : MessageType.Recieve),

                    //Image
                    avatarImage = speechPart.character.ToLower().Equals(USER_NAME) ? userImage : characterImage,

                    //Character nanme
                    characaterName = characterName
                };

                //Add message to message flow
                messages.Add(tempMessage);
            }
        }

        private void HighlightLastMessage()
        {
            // Needs at least one child under messageParent; the button only shows after a sent
            // bubble has been spawned there.
            Transform lastMessage = messageParent.GetChild(messageParent.childCount - 1);

            lastMessage.Find("MessageBackground").GetComponent<Image>().color = messageSentColor;
            lastMessage.Find("MessageBackground/message").GetComponent<TMP_Text>().color = Color.black;
        }

        /// <summary>
        /// The next ShowMessage call hides the area again, whatever was set here.
        /// </summary>
        public void ToggleContinueButton(bool show)
        {
            conversationButtonParent.gameObject.SetActive(show);
        }

        /// <summary>
        /// Lets StartConversation run again from index 0. Destroy takes effect at the end of the
        /// frame, so the loop over the children is not disturbed by the removals.
        /// </summary>
        public void ResetMessages()
        {
            conversationComplete = false;
            currentMessage = -1;
            messages.Clear();

            foreach (Transform child in messageParent)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
