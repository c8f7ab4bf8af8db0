// Stand-in for the game's ChatManager: flashes the chat text while typing.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ChatManager : MonoBehaviour
{
    public static ChatManager instance;
    public ChatUI chatUI;

    void Awake() { instance = this; }

    public void AddLetter(string letter)
    {
        chatUI.chatText.text += letter;
        TypeEffect(Color.yellow);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TypeEffect(Color _color)
    {
        if (chatUI && chatUI.chatText) chatUI.chatText.color = _color;
    }
}
