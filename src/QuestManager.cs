/*
 * Keeps one quest manager and sorts quests from the serialized list into available, active and
 * completed collections keyed by quest name. A NewQuest event makes a quest available and
 * activates it, calling its Initialize, and a completion event moves it to the completed set. One
 * main quest is active at a time, while any number of side quests can be.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestManager : MonoBehaviour
{
    private static QuestManager _instance;

    private Quest _activeQuest;
    private Dictionary<string, Quest> _activeSideQuests = new Dictionary<string, Quest>();
    private Dictionary<string, Quest> _availableQuests = new Dictionary<string, Quest>();
    private Dictionary<string, Quest> _completedQuests = new Dictionary<string, Quest>();

    [SerializeField] private List<Quest> _allQuestsInGame;

    public static QuestManager Instance
    {
        get { return _instance; }
    }

    public Quest ActiveQuest { get { return _activeQuest; } }
    /// <summary>
    /// These return the live dictionaries, so changes made through them change the manager's state.
    /// </summary>
    public Dictionary<string, Quest> ActiveSideQuests { get { return _activeSideQuests; } }
    public Dictionary<string, Quest> AvailableQuests { get { return _availableQuests; } }
    public Dictionary<string, Quest> CompletedQuests { get { return _completedQuests; } }

    public List<Quest> AllQuestsInGame { get { return _allQuestsInGame; } }

    void Awake()
    {
        // A second manager destroys its object and leaves the first as the instance.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            _instance = this;
        }
    }
    
    void OnEnable()
    {
        GameEvents.NewQuest += NewQuest;
        GameEvents.AQuestWasCompleted += QuestCompleted;
    }

    void OnDisable()
    {
        GameEvents.NewQuest -= NewQuest;
        GameEvents.AQuestWasCompleted -= QuestCompleted;
    }

    /// <summary>
    /// A quest handed out by name becomes available and active at once; one already available or
    /// completed is left as it is.
    /// </summary>
    void NewQuest(string questName)
    {
        if (_availableQuests.ContainsKey(questName) || _completedQuests.ContainsKey(questName))
        {
            return;
        }
        // Availability must come first, since ActivateQuest ignores names that are not in the
        // available set.
        MakeQuestAvailable(questName);
        ActivateQuest(questName);
    }

    void QuestCompleted(Quest quest)
    {
        CompleteQuest(quest.StaticInfo.QuestName);
    }

    public void ActivateQuest(string questName)
    {
        if (_availableQuests.ContainsKey(questName))
        {
            if (_availableQuests[questName].StaticInfo.MainQuest)
            {
                // A new main quest replaces the current one, which is not moved to any other set.
                _activeQuest = _availableQuests[questName]; _activeQuest.Initialize();
            }   
            else if(!_availableQuests[questName].StaticInfo.MainQuest)
            {
                var tempQuest = _availableQuests[questName];
                tempQuest.Initialize();
                // Side quests are keyed by name, so activating the same one twice leaves a single
                // entry.
                _activeSideQuests[tempQuest.StaticInfo.QuestName] = tempQuest;
            }
        }
    }

    public void MakeQuestAvailable(string questName)
    {
        // Each quest with a matching name is added. Dictionary.Add throws if the name is already a
        // key, so a name present twice in the list, or one already available, raises an exception.
        for(int i = 0; i < _allQuestsInGame.Count; i++)
            if (_allQuestsInGame[i].StaticInfo.QuestName == questName)
                _availableQuests.Add(_allQuestsInGame[i].StaticInfo.QuestName, _allQuestsInGame[i]);
    }

    public void UnactivateQuest(string questName)
    {

    }

    /// <summary>
    /// A completed quest leaves the available set, main and side quests alike.
    /// </summary>
    public void CompleteQuest(string questName)
    {
        if (_activeQuest != null && _activeQuest.StaticInfo.QuestName == questName)
        {
            // Completing the active main quest twice throws. Names that are neither the main quest
            // nor an active side quest are ignored.
            if (!_completedQuests.ContainsKey(questName))
            {
                _completedQuests.Add(_activeQuest.StaticInfo.QuestName, _activeQuest);
                _availableQuests.Remove(_activeQuest.StaticInfo.QuestName);
                _activeQuest = null;
            }
            else
            {
                throw new Exception("This Quest was previously completed. Something went wrong");
            }
        }
        else if(_activeSideQuests.ContainsKey(questName))
        {
            var quest = _activeSideQuests[questName];
            // Add here throws if a side quest with this name is already completed.
            _completedQuests.Add(quest.StaticInfo.QuestName, quest);
            _activeSideQuests.Remove(quest.StaticInfo.QuestName);
            _availableQuests.Remove(quest.StaticInfo.QuestName);
        }
    }

    private void PopulateDictionaries()
    {
    }
}
