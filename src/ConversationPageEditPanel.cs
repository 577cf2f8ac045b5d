/*
 * Edits one page of a conversation in place, identified by the page's index and the Conversation
 * instance given to SetConversationPage. Field edits write straight into that page. The delete,
 * move and add buttons change the conversation's page list and then ask the owning
 * EditConversationsPanel to refresh its pages. SetConversationPage must run before any handler,
 * because every handler reads the stored conversation and index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConversationPageEditPanel : MonoBehaviour
{

    private EditConversationsPanel editConversationsPanel;
    private Conversation conversation;
    private int pageNumber;

    public Image characterImage;
    public Dropdown characterDropdown;
    public InputField message;

    public Button deleteButton;
    public Button moveDownButton;
    public Button moveUpButton;
    public Button addButton;

    public void SetConversationPage(EditConversationsPanel editConversationsPanel, Conversation conversation, int pageNumber)
    {
        this.editConversationsPanel = editConversationsPanel;
        this.conversation = conversation;
        this.pageNumber = pageNumber;

        // Refresh only reads the page; it relies on pageNumber being a valid index.
        Refresh();
    }

    private void Refresh()
    {
        Conversation.ConversationPage page = conversation.GetPageAt(pageNumber);
        // The sprite changes only for an index that is inside characterImages. The dropdown below
        // is set either way.
        if (page.character >= 0 && page.character < GameSpace.instance.conversationPanel.characterImages.Length) {
            characterImage.sprite = GameSpace.instance.conversationPanel.characterImages[page.character];
        }
        characterDropdown.value = page.character;
        // The message text is assigned 0.05 s later by Unity's Invoke. It re-reads the page at
        // that moment instead of using the page fetched here.
        Invoke("SetText", 0.05f);
    }

    private void SetText()
    {
        Conversation.ConversationPage page = conversation.GetPageAt(pageNumber);
        message.text = page.message;
    }

    public void OnDeleteClicked()
    {
        conversation.RemovePage(pageNumber);
        editConversationsPanel.RefreshPages();
    }

    public void OnMoveUpClicked()
    {
        conversation.MovePageUp(pageNumber);
        editConversationsPanel.RefreshPages();
    }

    public void OnMoveDownClicked()
    {
        conversation.MovePageDown(pageNumber);
        editConversationsPanel.RefreshPages();
    }

    public void OnAddClicked()
    {
        Conversation.ConversationPage page = new Conversation.ConversationPage();
        page.message = "My Line";
        // The new page goes right after this one, keeps the default character 0, and starts with
        // placeholder text.
        conversation.AddPageAt(page, pageNumber + 1);
        editConversationsPanel.RefreshPages();
    }

    public void OnMessageChanged(string val)
    {
        conversation.GetPageAt(pageNumber).message = val;
    }

    public void OnCharacterChanged(int val)
    {
        conversation.GetPageAt(pageNumber).character = val;
        characterImage.sprite = GameSpace.instance.conversationPanel.characterImages[val];
    }

}
