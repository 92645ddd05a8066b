/*
 * Plays a phone-style chat built from a list of message entries set on a graph node, rather than
 * from a script section. StartConversation adds a send button, turns each entry into a MessageFlow
 * and shows the first one, then waits for conversationComplete. ShowMessage runs per message.
 * Received messages move on by themselves after their delay, while a sent message reveals the
 * button, and its press moves the shared currentMessage cursor forward. ResetMessages clears the
 * cursor, the list and the spawned bubbles for another run.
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
    public class PhonePopupNodeMessages : MonoBehaviour
    {
        [Header("Set via node")]
        [ReadOnly]
        public List<PhonePopupNode.NodeMessages> nodeMessageList = new List<PhonePopupNode.NodeMessages>();

        [Header("Set via Insepctor")]
        public ScrollRect scrollRect;
        public Transform conversationButtonParent;
        public GameObject sendButtonPrefab;
        /// <summary>
        /// Painted onto the newest bubble's background when send is pressed, with its text set to
        /// black.
        /// </summary>
        public Color messageSentColor;

        [Header("Message Info")]
        public Transform messageParent;
        public GameObject sendMessagePrefab;
        public GameObject receiveMessagePrefab;
        public GameObject typingMessagePrefab;

        /// <summary>
        /// Rebuilt from nodeMessageList on each StartConversation, so Inspector values do not last.
        /// </summary>
        public List<MessageFlow> messages = new List<MessageFlow>();
        [System.Serializable]
        public class MessageFlow
        {
            /// <summary>
            /// Holds the resolved "{messageiLocID}/text" string shown in the bubble.
            /// </summary>
            public string messageText;

            public MessageType messageType;
            public bool showTypingMessage;
            /// <summary>
            /// Copied from the node entry; a received message waits this long before and again
            /// after its bubble.
            /// </summary>
            public float delay;

            public Sprite avatarImage;
            public string characaterName;
            /// <summary>
            /// Holds the "{messageiLocID}/button/send" key; the button label itself is set to the
            /// fixed text "Send".
            /// </summary>
            public string sendButtonLoc;
        }

        public bool conversationComplete;

        /// <summary>
        /// Begins at -1 so that the first advance shows entry 0.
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
        public const string USER_NAME = "user";

        public enum MessageType { Send, Recieve };

        /// <summary>
        /// Caches the managers used when resolving avatar images. If these are still null, the
        /// lookups throw inside the try block and the images stay null.
        /// </summary>
        public void Start()
        {
            //Get avatarImageManager
            this.avatarManager = Singleton<Avatars.AvatarManager>.Instance;

            //Get scenarioManager
            this.scenarioManager = Singleton<Mibeza.ScenarioManager>.Instance;
        }

        /// <summary>
        /// The button is made before any message is shown, so an empty list still finds it and
        /// hides it at once.
        /// </summary>
        public IEnumerator StartConversation()
        {
            SetUpSendButton();
            CreateMessagesFromList();
            ShowNextMessage();


            GetComponent<UIWindow>()?.SetupUIElements();
            // Returns only after the cursor passes the end of the list.
            yield return new WaitUntil(() => conversationComplete);
        }

        /// <summary>
        /// For a list of 2, the third call sets currentMessage to 2, which equals the count, so the
        /// conversation is marked complete and the button is hidden.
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
            // The button area stays hidden until a sent message has been displayed.
            conversationButtonParent.gameObject.SetActive(false);

            if (message.delay > 0)
            {
                yield return new WaitForSeconds(message.delay);
            }

            // A typing bubble needs both a received message and showTypingMessage; a user entry
            // with the flag set gets none.
            if (message.messageType == MessageType.Recieve && message.showTypingMessage)
            {
                // With delay 2, the real bubble appears after 2 + 2 + 2 + 1 = 7 s, and the
                // following message begins 2 s after that.
                yield return new WaitForSeconds(2f);

                GameObject typingMessage = SpawnMessagePrefab(message, true);

                yield return new WaitForSeconds(2f);

                Destroy(typingMessage);

                MoveToBottom();

                yield return new WaitForSeconds(1f);
            }


            // Spawned synchronously inside StartCoroutine when there is no delay and no typing
            // bubble.
            SpawnMessagePrefab(message);

            if (message.messageType == MessageType.Recieve)
            {
                if (AudioController.Instance != null)
                {
                    AudioController.Instance.PlayUI(UISounds.TextMessage);
                }

                yield return new WaitForSeconds(message.delay);

                // Received messages chain on without input until a sent message or the end is
                // reached.
                ShowNextMessage();
            }

            if (message.messageType == MessageType.Send)
            {
                // The button reappears 1 s after a sent bubble, and only its press moves past that
                // message.
                yield return new WaitForSeconds(1f);
                conversationButtonParent.gameObject.SetActive(true);
            }
        }

        private GameObject SpawnMessagePrefab(MessageFlow message, bool isTyping = false)
        {
            // typingMessagePrefab is used for the typing bubble; the real bubble gets the send or
            // receive prefab by type.
            GameObject messagePrefab = Instantiate(isTyping ? typingMessagePrefab : GetMessagePrefab(message), messageParent);
            messagePrefab.Find(MESSAGE_TEXT).GetComponent<TMP_Text>().text = isTyping ? "Typing..." : message.messageText;

            if (message.avatarImage != null)
            {
                messagePrefab.transform.FindInChildren(AVATAR_IMAGE).GetComponent<Image>().sprite = message.avatarImage;
            }

            // Every prefab needs a descendant named by NAME_TEXT; the avatar image is set only
            // when a sprite was found.
            messagePrefab.transform.FindInChildren(NAME_TEXT).GetComponent<TMP_Text>().text = message.characaterName;

            MoveToBottom();
            messagePrefab.Find(MESSAGE_TEXT).GetComponent<TMP_Text>().ForceMeshUpdate();

            return messagePrefab;
        }

        /// <summary>
        /// Updates the canvas layout first so the new bubble counts, then scrolls to the bottom
        /// over 1 s at a linear rate.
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
                // The highlight must run before ShowNextMessage, which can spawn the next bubble
                // immediately and make it the last child.
                HighlightLastMessage();
                ShowNextMessage();
                AudioController.Instance.PlayUI(UISounds.Appear);
            });

            sendButton.GetComponentInChildren<TMP_Text>().text = "Send";
        }

        /// <summary>
        /// Each node entry becomes one MessageFlow, Send when isUserMessage is set and Recieve
        /// otherwise, with the type choosing both image and label.
        /// </summary>
        private void CreateMessagesFromList()
        {
            messages.Clear();

            foreach (var node in nodeMessageList)
            {
                //Set up avatar images
                Sprite userImage = null;
                Sprite characterImage = null;

                try
                {
                    // Only the image needed for the entry's side is looked up; any exception is
                    // logged and the image stays null.
                    if (node.isUserMessage)
                    {
                        if (avatarManager.avatarBank.GetAvatarInfoByID(Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName()) != null)
                            userImage = avatarManager.avatarBank.GetAvatarInfoByID(Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName()).closeupImage;
                    }
                    else
                    {
                        // characterNameForImage maps to an avatar bank ID through the current
                        // scenario, then to that avatar's close-up; a null at either step leaves
                        // no image.
                        if (scenarioManager.CurrentScenario.GetAvatarBankIDViaCharacterName(node.characterNameForImage) != null)
                            if (avatarManager.avatarBank.GetAvatarInfoByID(scenarioManager.CurrentScenario.GetAvatarBankIDViaCharacterName(node.characterNameForImage)) != null)
                                characterImage = avatarManager.avatarBank.GetAvatarInfoByID(scenarioManager.CurrentScenario.GetAvatarBankIDViaCharacterName(node.characterNameForImage)).closeupImage;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error getting avatar image for the phone popup will use default: " + e);
                }


                // User entries are always labelled "You". Others use characterNameForImage unless
                // "{messageiLocID}/characterName" gives a non-empty text.
                string characterName = node.isUserMessage ? "You" : node.characterNameForImage;

                if (!string.IsNullOrEmpty(Localisation.GetText($"{node.messageiLocID}/characterName")) && !node.isUserMessage)
                {
                    characterName = Localisation.GetText($"{node.messageiLocID}/characterName");
                }

                //Create new temp message
                var tempMessage = new MessageFlow()
                {
                    //Message
                    messageText = Localisation.GetText($"{node.messageiLocID}/text"),

                    showTypingMessage = node.showTypingMessage,

                    //Delay
                    delay = node.delay,

                    //Type
                    messageType = (node.isUserMessage ? MessageType.Send : MessageType.Recieve),

                    //Image
                    avatarImage = node.isUserMessage ? userImage : characterImage,

                    //Character nanme
                    characaterName = characterName,

                    sendButtonLoc = $"{node.messageiLocID}/button/send"
                };

                //Add message to message flow
                messages.Add(tempMessage);
            }
        }

        private void HighlightLastMessage()
        {
            // Requires at least one bubble under messageParent; the button only appears after a
            // sent bubble exists.
            Transform lastMessage = messageParent.GetChild(messageParent.childCount - 1);

            lastMessage.Find("MessageBackground").GetComponent<Image>().color = messageSentColor;
            lastMessage.Find("MessageBackground/message").GetComponent<TMP_Text>().color = Color.black;
        }

        /// <summary>
        /// A later ShowMessage call hides the area again regardless of this setting.
        /// </summary>
        public void ToggleContinueButton(bool show)
        {
            conversationButtonParent.gameObject.SetActive(show);
        }

        /// <summary>
        /// Destroy removes the bubbles at the end of the frame, so the loop over messageParent runs
        /// over the full set of children.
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
