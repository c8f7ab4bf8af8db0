// Stand-in for the game's ChatUI: the chat prefix label and the text placed after it.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class ChatUI : MonoBehaviour
{
    public TextMeshProUGUI chatPrefixText, chatText;
    public float chatTextOffset;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { SetChatTextOffset(); }

    public void SetChatTextOffset() { chatTextOffset = chatPrefixText ? chatPrefixText.text.Length * 12f : 0f; }
}
