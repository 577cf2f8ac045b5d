/*
 * Edits the named conversations kept by the conversations manager. The dropdown lists conversation
 * names. RefreshPages rebuilds one page panel per page of the chosen conversation and stores it in
 * currentConversation, which add-page then uses. Two toggles mirror the manager's mission start
 * and end flags.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class EditConversationsPanel : MonoBehaviour {
    public GameObject ConversationPageEditPanelPrefab;
    public GameControls gameControls;
    public Dropdown chosenConversation;
    public InputField createTextField;
    public Toggle missionStartEnabledToggle;
    public Toggle missionEndEnabledToggle;
    public GameObject conversationPagesGO;

    Conversation currentConversation;

    private void OnEnable() {
        RefreshList();
        // Pages are first loaded for "MISSION_START" whatever the dropdown shows; if no
        // conversation has that name, no pages are shown.
        RefreshPages("MISSION_START");
        missionStartEnabledToggle.isOn = GameSpace.instance.conversationsManager.missionStartEnabled;
        missionEndEnabledToggle.isOn = GameSpace.instance.conversationsManager.missionEndEnabled;
    }

    public void OnMissionStartChanged(bool val) {
        GameSpace.instance.conversationsManager.missionStartEnabled = val;
    }

    public void OnMissionEndChanged(bool val) {
        GameSpace.instance.conversationsManager.missionEndEnabled = val;
    }

    public void OnAddPageClicked() {
        // Re-resolves currentConversation from the dropdown before appending, and places the new
        // page at an index equal to the page count, which is the end.
        RefreshPages();
        Conversation.ConversationPage cp = new Conversation.ConversationPage();
        cp.message = "My Line";
        currentConversation.AddPageAt(cp, currentConversation.GetPageCount());
        RefreshPages();
    }

    public void OnCloseClicked() {
        if (gameControls!=null) {
            gameControls.OutUI();
            gameControls.OutMenuUI();
        }
       this.gameObject.SetActive(false);
    }


    public void OnCreateClicked() {
        string newConvName = createTextField.text;
        // An existing name is not created twice, but the list is rebuilt and the last option
        // selected either way.
        if (GameSpace.instance.conversationsManager.GetConversation(newConvName) == null) {
            GameSpace.instance.conversationsManager.CreateConversation(newConvName);
        }
        RefreshList();

        chosenConversation.value = chosenConversation.options.Count - 1;
    }

    public void OnDeleteClicked() {
        // Removes the conversation whose name is the dropdown's current text.
        Dropdown.OptionData chosen = chosenConversation.options[chosenConversation.value];
        string convName = chosen.text;
        GameSpace.instance.conversationsManager.RemoveConversation(convName);
        RefreshList();
        RefreshPages();
    }

    public void OnChosenConversationChanged(int val) {
        Dropdown.OptionData chosen = chosenConversation.options[chosenConversation.value];
        RefreshPages(chosen.text);
    }

    void RefreshList() {
        Dictionary<string, Conversation> conversations = GameSpace.instance.conversationsManager.GetConversations();

        // Options are the dictionary keys in enumeration order, replacing the whole list each
        // time.
        List<Dropdown.OptionData> dropDownOptionsData = new List<Dropdown.OptionData>(); 
        foreach(KeyValuePair<string, Conversation> kvp in conversations) {
            Dropdown.OptionData opt = new Dropdown.OptionData(kvp.Key);
            dropDownOptionsData.Add(opt);
        }
        chosenConversation.options = dropDownOptionsData;



    }

    public void RefreshPages(){
        // Clamps the selection after the list has shrunk: with 3 options and value 3, it becomes
        // 2. With an empty list it becomes -1, which leads to the null branch below.
        if (chosenConversation.value >= chosenConversation.options.Count) {
            chosenConversation.value = chosenConversation.options.Count - 1;
        }
        if (chosenConversation.options.Count > 0 && chosenConversation.value >= 0 && chosenConversation.value <= chosenConversation.options.Count - 1) {
            Dropdown.OptionData chosen = chosenConversation.options[chosenConversation.value];
            RefreshPages(chosen.text);
        } else {
            RefreshPages(null);
        }
    } 

    public void RefreshPages(string convName) {
        foreach (Transform child in conversationPagesGO.transform) {
            // Destroy takes effect at the end of the frame, but the loop still removes every old
            // page panel before new ones are added.
            GameObject.Destroy(child.gameObject);
        }

        if (convName == null) {
            currentConversation = null;
        } else {
            currentConversation = GameSpace.instance.conversationsManager.GetConversation(convName);
        }

        if (currentConversation!=null) {           
            int count = currentConversation.GetPageCount();
            for (int i = 0; i < count; i++) {
                Conversation.ConversationPage cp = currentConversation.GetPageAt(i);
                ConversationPageEditPanel panel =  GameObject.Instantiate(ConversationPageEditPanelPrefab).GetComponent<ConversationPageEditPanel>();
                panel.gameObject.transform.SetParent(conversationPagesGO.transform);
                // SetParent keeps the world transform by default, so local scale and position are
                // reset after parenting.
                panel.transform.localScale = new Vector3(1f, 1f, 1f);
                panel.transform.localPosition = new Vector3(0f, 0f, 0f);

                // Each panel receives this editor, the conversation and its page index.
                panel.SetConversationPage(this, currentConversation, i);
            }
        }

    }



}
