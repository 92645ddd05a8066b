/*
 * Turns the current customisation choices into a Staging and hands it to a Staging sequence from
 * the bank. OnEnter reads the environment and the avatar list, and stops with a logged error if
 * either is missing. It writes the environment name, a comma-separated avatar list and each
 * avatar's name by index into session state. It then fills the staging with the scene reference,
 * characters, seats, a start camera named after the scene, triggers and an idle start direction
 * for every character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using XNode;
using CharacterInfo = Mibeza.CharacterInfo;
using Mibeza.Avatars;

[Node.NodeTint("#007b99")]
[Node.CreateNodeMenu("Common/DynamicStaging")]
public class DynamicStagingNode : StepNode
{
    public Trigger[] startTriggers;

    private const string SEQUENCE_NAME = "Staging";

    private const string DYNAMIC_STAGING = "dynamic_staging";
    public string environmentKey = "environment";
    public string avatarsKey = "avatars";
    public bool fadeIn = true;

    private string[] GetCharacters(IEnumerable<CharacterInfo> characterInfos)
    {
        // A null list yields an empty array, not null.
        return characterInfos?.Select(a => a.avatarName).ToArray() ?? Array.Empty<string>();
    }

    /// <summary>
    /// Named seats are kept; each unnamed entry gets the lowest "SeatN", with N from 1 to the entry
    /// count, that is still free. For example, seats "", "Seat1", "" give Seat2, Seat1, Seat3. When
    /// an unnamed entry is reached, at most count minus one numbers are blocked, so a free one is
    /// always found.
    /// </summary>
    private string[] GetSeats(IEnumerable<CharacterInfo> characterInfos)
    {
        var seats = new string[characterInfos.Count()];
        int i = 0;
        foreach (CharacterInfo characterInfo in characterInfos)
        {
            // Free seats are checked against earlier entries and every named seat in the list.
            if (String.IsNullOrEmpty(characterInfo.seat))
            {
                for (int j = 1; j <= seats.Length; j++)
                {
                    if (!seats.Contains($"Seat{j}") && !characterInfos.Any(c => c.seat == $"Seat{j}"))
                    {
                        seats[i] = $"Seat{j}";
                        break;
                    } 

                }
            }
            else
            {
                seats[i] = characterInfo.seat;
            }
            i++;
        }

        return seats;
    }

    public override void OnEnter()
    {
        base.OnEnter();

        EnvironmentInfo environmentInfo =
            CustomisationsStorage.GetCurrentCustomisationValue<EnvironmentInfo>(environmentKey);
        var avatarInfos = CustomisationsStorage.GetCurrentCustomisationValue<CharacterInfo[]>(avatarsKey);

        if (environmentInfo == null)
        {
            Debug.LogError("ERROR: ENVIRONMENT KEY RETURNED NULL");
            return;
        }

        if (avatarInfos == null)
        {
            Debug.LogError("ERROR: AVATARS KEY RETURNED NULL");
            return;
        }

        ScenarioManager.Instance.currentSession.SetState("ENVIRONMENT_NAME", environmentInfo.name);
        ScenarioManager.Instance.currentSession.SetState("AVATARS_LIST",
            string.Join(", ", avatarInfos.Select(a => a.avatarName).ToArray()));

        for (int i = 0; i < avatarInfos.Length; i++)
        {
            ScenarioManager.Instance.currentSession.SetState(StateVars.SET_AVATAR_NAME(i), avatarInfos[i].avatarName);
        }

        Staging staging = new Staging();

        // GetSceneReference logs an error and returns null when the scene ID is not in the bank.
        staging.Scene = EnvironmentManager.Instance.environmentBank.GetSceneReference(environmentInfo.sceneID);
        staging.characters = GetCharacters(avatarInfos);
        staging.environmentInfo = environmentInfo;
        staging.characterInfo = avatarInfos;
        staging.seats = GetSeats(avatarInfos);

        // Start camera at time 0 with no transition, named "dynamic_staging_" plus the scene ID,
        // e.g. "dynamic_staging_A" for scene ID "A".
        staging.startCameraInstruction = new CameraInstruction(0.0f, "dynamic_staging_" + environmentInfo.sceneID,
            new CameraTransition(CameraTransitionType.None));
        staging.startDirectionsChoice = Staging.StartingDirectionChoice.Node;
        // Missing triggers become an empty array.
        staging.startTriggers = startTriggers ?? Array.Empty<Trigger>();

        List<AvatarDirection> avatarDirections = new List<AvatarDirection>();
        foreach (var characterName in staging.characters)
        {
            // Every character gets the same start direction: "idle" and "user", emotion unchanged,
            // neutral stance.
            avatarDirections.Add(new AvatarDirection(characterName, "idle", "user",
                Mibeza.Avatars.Emotions.NoChange, Mibeza.Avatars.Stances.Neutral));
        }

        staging.startAvatarDirection = avatarDirections.ToArray();

        staging.fadeIn = fadeIn;

        var sequence = InstantiateSequenceFromBank<ChangeStagingSequence>(SEQUENCE_NAME);
        sequence.staging = staging;
    }
}
