/*
 * Holds an avatar's name, avatar ID, voice ID and seat as plain strings.
 */
namespace Mibeza
{
    public class CharacterInfo
    {
        public string avatarName;
        public string avatarID;
        public string voiceID;
        public string seat;
    }
}
