/*
 * Drives keyboard and gamepad navigation over the active menu's list of UI objects, with a stack
 * of opened menu panels behind it. SetCurrentButtons makes a panel current and pushes it if it is
 * marked for the stack. Update reads axes and buttons each frame, moves the selection through
 * SelectItem and SelectNext, and turns Submit and Cancel into button submits or a close action.
 * PopPanel and ClearAllExceptMain unwind the stack and reactivate the panel below. The shared
 * state is currentButtons, the selected index and the MoveUsed latch; SetCurrentButtons must run
 * before navigation, since most methods index currentButtons.InObjects without a null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using SmartLocalization;

public class CustomInputController : MonoBehaviour 
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other code reaches.
    /// </summary>
    public static CustomInputController Instance { get; private set; }
    public static bool DEBUG = false;

    /// <summary>
    /// Latch that lets one stick push or button press move the selection only one step; Update sets
    /// and clears it.
    /// </summary>
    public bool MoveUsed { get; private set; }

    [Serializable]
    public enum InputMenu
    {
        Main,
        Achievements,
        Settings,
        LevelSelection,
        Pause,
        EndScreen,
        SettingsAudio,
        SettingsExtra,
        CarSelect,
        GenericPopUp,
        LevelSelectLeaderboard,
        Language,
        GroupSelection,
        DevGhost,
    }

    [Serializable]
    public class InputButtons
    {
        public InputMenu InMenu;
        public GameObject[] InObjects;
        public Button CloseAction;
        /// <summary>
        /// When false, the panel becomes current but is not pushed, so PopPanel never returns to
        /// it.
        /// </summary>
        public bool AddToStack = true; 
    }

    public AudioSource buttonAudio;
    private InputButtons currentButtons;
    public EventSystem eventSystem;
    private bool released;
    /// <summary>
    /// Index into currentButtons.InObjects; it is wrapped into range by SelectNext.
    /// </summary>
    private int selected;

    private Stack<MenuPanel> panelStack;
    /// <summary>
    /// Stays false until the first Button selection, so that selection plays no sound.
    /// </summary>
    private bool firstSelectionAtStart = false;

    public InputMenu GetCurrentMenu()
    {
        // Reports Main while no panel has been set yet.
        return currentButtons == null ? InputMenu.Main : currentButtons.InMenu;
    }

    public int GetSelected()
    {
        return selected;
    }

    private void Awake()
    {
        Instance = this;
        panelStack = new Stack<MenuPanel>();

        // Runs for the life of the component and only logs connect and disconnect transitions.
        StartCoroutine(CheckForControllers());
    }

    private bool connected = false;

    IEnumerator CheckForControllers()
    {
        while(true)
        {
            string[] controllers = Input.GetJoystickNames();

            if(!connected && controllers.Length > 0)
            {
                connected = true;
                Debug.Log("Connected ");
            }
            else if(connected && controllers.Length == 0)
            {
                connected = false;
                Debug.Log("Disconnected");
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// The panel is pushed only if it is not already somewhere in the stack, so reopening a panel
    /// keeps its old position. SelectItem(0) starts from the given selection and, if that item
    /// cannot take focus, steps forward until one can.
    /// </summary>
    public void SetCurrentButtons(MenuPanel activeButtons, int selection = 0)
    {
        if(DEBUG)
        {
            Debug.Log("||||||||||||||||||||||| SetCurrentButtons " + activeButtons.Inputs.InMenu + " obj count " + activeButtons.Inputs.InObjects.Length + " selection " + selection);
        }

        if(activeButtons != null && activeButtons.Inputs.AddToStack)
        {
            if(!panelStack.Contains(activeButtons))
            {
                if(DEBUG)
                {
                    Debug.Log("Add to stack " + activeButtons.Inputs.InMenu);
                }
                panelStack.Push(activeButtons);
            }
        }

        currentButtons = activeButtons.Inputs;
        selected = selection;
        ClearHighlightedButtons();
        SelectItem(0);
        if (currentButtons.InObjects[selected].GetComponent<Button>())
            SetHighlighted(currentButtons.InObjects[selected].GetComponent<Button>());
    }

    private int swipe = -1;

    public void ClearHighlightedButtons()
    {
        if(currentButtons == null)
            return;

        for(int j = 0; j < currentButtons.InObjects.Length; j++)
            if(IsValidButton(j))
                ResetButtonSelections(currentButtons.InObjects[j].GetComponent<Button>());
    }
    /// <summary>
    /// A usable Button must exist, be active in the hierarchy, carry a Button component and be
    /// interactable.
    /// </summary>
    private bool IsValidButton(int i)
    {
        return currentButtons.InObjects[i] != null
            && currentButtons.InObjects[i].activeInHierarchy
            && currentButtons.InObjects[i].GetComponent<Button>() != null
            && currentButtons.InObjects[i].GetComponent<Button>().interactable;
    }
      
    /// <summary>
    /// Resetting the opposite trigger first keeps a stale trigger from firing later and undoing the
    /// state just set.
    /// </summary>
    private void ResetButtonSelections(Button but)
	{    
        Animator anim = but.GetComponent<Animator>();
        
		if(anim != null && anim.isInitialized)
		{
            anim.ResetTrigger("Highlighted");
            anim.SetTrigger("Normal");
		}
	}

    private void SetHighlighted(Button but)
    {
        Animator anim = but.GetComponent<Animator>();

        if(anim != null && anim.isInitialized)
        {
            anim.ResetTrigger("Normal");
            anim.SetTrigger("Highlighted");
		}
						
		but.Select();
        eventSystem.SetSelectedGameObject(but.gameObject);
	}

    /// <summary>
    /// Items can be skipped: null, inactive, or a Button that is not interactable. An active item
    /// without a Button counts as selectable. The search makes at most 10 further steps. With move
    /// 0 it steps as move -1 does, forward through the list, so with 4 items, selected 3 and item 3
    /// inactive, it wraps to 0.
    /// </summary>
    public void SelectItem(float move)
    {
        if(move != 0)
        {
            SelectNext(move);
        }

        bool foundOne = false;
        int tries = 0;

        // The 10-try cap ends the loop when no item in the menu can take focus; selected is then
        // left on the last item tried.
        while(!foundOne && tries < 10)
        {
            if(currentButtons.InObjects[selected] != null)
            {
                //Arr. på bilmenyn
                if(currentButtons.InObjects[selected].activeInHierarchy)
                {
                    if(currentButtons.InObjects[selected].GetComponent<Button>() == null || currentButtons.InObjects[selected].GetComponent<Button>().interactable)
                    {
                        foundOne = true;
                        continue;
                    }
                }
            }

            if(move == 0)
                move = -1;

            SelectNext(move);
            tries++;
        }

        if(!foundOne)
            return;

        if(currentButtons.InObjects[selected] == null)
            return;

        if(currentButtons.InObjects[selected].GetComponent<Button>())
        {
            if(DEBUG)
            {
                Debug.Log("SET selected " + currentButtons.InObjects[selected].gameObject.name);
            }
            eventSystem.SetSelectedGameObject(currentButtons.InObjects[selected]);

            //Tillfixning, lite dålig symmetri mellan start och när man lämnat en meny
            if (!firstSelectionAtStart)
                firstSelectionAtStart = true;
            else if (UIController.Instance == null || (UIController.Instance != null && (UIController.Instance.ChallengeUi.RaceOverUi.gameObject.activeSelf || UIController.Instance.PausePopUp.gameObject.activeSelf)))
                buttonAudio.Play();
        }
        else if(currentButtons.InObjects[selected].GetComponent<Scrollbar>())
        {

        }
    }

    /// <summary>
    /// Runs after PopPanel and selects the item again after 0.2 seconds, once the reactivated panel
    /// has had time to set up.
    /// </summary>
    IEnumerator SelectButton()
    {
        yield return new WaitForSeconds(0.2f);

        eventSystem.SetSelectedGameObject(currentButtons.InObjects[selected]);

        if (currentButtons.InObjects[selected].GetComponent<Button>())
        {
            SetHighlighted(currentButtons.InObjects[selected].GetComponent<Button>());
        }
    }

    public void SelectNext(float move)
    {
        //Clear selection
        ClearHighlightedButtons();

        // A negative move goes forward and a positive move goes back. With 5 items, selected 4 and
        // move -1 gives 5, which wraps to 0; selected 0 and move 1 wraps to 4.
        if(move < 0)
            selected++;
        else
            selected--;

        if(currentButtons.InObjects.Length-1 < selected)
            selected = 0;
        else if(selected < 0)
            selected = currentButtons.InObjects.Length-1;

        if(currentButtons != null && currentButtons.InObjects[selected] != null)
        {
            if(currentButtons.InObjects[selected].GetComponent<Button>() != null)
                SetHighlighted(currentButtons.InObjects[selected].GetComponent<Button>());
        }
    }


    public void PopPanel()
    {
        // The bottom panel is never popped, so the stack always keeps its first entry.
        if(panelStack.Count > 1)
        {
            panelStack.Pop();

            panelStack.Peek().Activate(true);

            ClearHighlightedButtons();
            SelectItem(0);
            StartCoroutine(SelectButton());
        }
    }

    private void Update()
    {
        // While the quit dialog is open, _androidExiting blocks all input until OnDialogClose
        // clears it.
        if(Main.Instance == null || currentButtons == null ||_androidExiting)
            return;

        if(SceneLoader.Instance == null || SceneLoader.Instance.IsLoading)
            return;

        // Submit and Cancel are handled only when paused, in a menu, or in one of the listed
        // overlay menus.
        if(Main.Instance.IsPaused || Main.Instance.InMenu || currentButtons.InMenu == InputMenu.CarSelect || currentButtons.InMenu == InputMenu.EndScreen || currentButtons.InMenu == InputMenu.GenericPopUp || currentButtons.InMenu == InputMenu.DevGhost)
        {
            bool cancelButton = Input.GetButtonUp("Cancel");
            bool submitButton = Input.GetButtonDown("Submit");
            bool cancelPressed = Input.GetButtonDown("Cancel");

            // On TV devices joystick button 0 is Submit and button 1 is Cancel, read directly
            // instead of through the input axes.
            if(DeviceSettings.RunningOnTV)
            {
                cancelButton = Input.GetKeyUp(KeyCode.Joystick1Button1);
                submitButton = Input.GetKeyDown(KeyCode.Joystick1Button0);
                cancelPressed = Input.GetKeyDown(KeyCode.Joystick1Button1);
            }

            if(currentButtons != null && (selected > -1) && submitButton && currentButtons.InObjects[selected].GetComponent<Button>() != null)
            {
                currentButtons.InObjects[selected].GetComponent<Button>().OnSubmit(new BaseEventData(eventSystem));
            }

            //Don't close on main
            if(currentButtons.InMenu == InputMenu.Main && cancelPressed)
                return;
            
            //Exit game
            if(currentButtons.InMenu == InputMenu.Main && cancelButton)
            {
                // Set before the dialog is shown so that later frames ignore input while it is
                // open.
                _androidExiting = true;
            
                AndroidDialog.Create(
                    LanguageManager.Instance.GetTextValue("Locale.Exit"), 
                    LanguageManager.Instance.GetTextValue("Locale.QuitGame"), 
                    LanguageManager.Instance.GetTextValue("Locale.Yes"), LanguageManager.Instance.GetTextValue("Locale.No")).ActionComplete += OnDialogClose;

                return;
            }

            // Cancel closes a non-Main panel by submitting its CloseAction, and only when
            // something lies beneath it on the stack.
            if(cancelButton && currentButtons.InMenu != InputMenu.Main && panelStack.Count > 1 && currentButtons.CloseAction != null)
            {
                if(DEBUG)
                {
                    Debug.Log("previousPanel " + panelStack.Peek());
                }

                currentButtons.CloseAction.OnSubmit(new BaseEventData(eventSystem));
                return;
            }
        }

        //Stop input when currently doing stuff
        if(!Main.Instance.InMenu && currentButtons.InMenu != InputMenu.EndScreen && currentButtons.InMenu != InputMenu.Pause && currentButtons.InMenu != InputMenu.CarSelect && currentButtons.InMenu != InputMenu.GenericPopUp
            && currentButtons.InMenu != InputMenu.DevGhost)
        {
            // In play outside any menu, only the listed overlay menus get navigation.
            return;
        }
        if(currentButtons.InMenu == InputMenu.LevelSelectLeaderboard)
        {
            return;
        }

        // These menus scroll side to side, so they read the Horizontal axis; every other menu
        // reads Vertical.
        bool xScrollMenu = currentButtons.InMenu == InputMenu.Achievements || currentButtons.InMenu == InputMenu.LevelSelection || currentButtons.InMenu == InputMenu.CarSelect || currentButtons.InMenu == InputMenu.Pause || currentButtons.InMenu == InputMenu.EndScreen 
            || currentButtons.InMenu == InputMenu.Language || currentButtons.InMenu == InputMenu.GroupSelection || currentButtons.InMenu == InputMenu.DevGhost;
        float move = Input.GetAxisRaw(xScrollMenu? "Horizontal":"Vertical");

        float min = 0.2f;

        min = 0.8f;

        // swipe 1 moves the list down and 0 moves it up, and it is reset to -1 so each value acts
        // once. In level selection, SelectedGroup 0 and 1 pick the first two track menus, and any
        // other value picks the third.
        if(swipe == 1 || swipe == 0)
        {
            if(currentButtons.InMenu == InputMenu.LevelSelection)
            {
                MainController main = FindObjectOfType<MainController>();
                if(main != null)
                {
                    if(main.SelectedGroup == 0)
                    {
                        if(swipe == 1)
                            main.TrackMenu.MoveDown();
                        if(swipe == 0)
                            main.TrackMenu.MoveUp();
                    }
                    else if(main.SelectedGroup == 1)
                    {
                        if(swipe == 1)
                            main.TrackMenu2.MoveDown();
                        if(swipe == 0)
                            main.TrackMenu2.MoveUp();
                    }
                    else
                    {
                        if(swipe == 1)
                            main.TrackMenu3.MoveDown();
                        if(swipe == 0)
                            main.TrackMenu3.MoveUp();
                    }
                }
                swipe = -1;
                MoveUsed = true;
            }
            else if(currentButtons.InMenu == InputMenu.Achievements)
            {
                if(swipe == 1)
                    FindObjectOfType<MenuAchievementScrollList>().MoveDown();
                if(swipe == 0)
                    FindObjectOfType<MenuAchievementScrollList>().MoveUp();
                swipe = -1;
                MoveUsed = true;
            }
        }

        // With min 0.8 the stick must pass 0.8 to step, and must drop below 0.1 (0.9 - 0.8) before
        // it can step again. A reading of 0.5 keeps the latch as it is.
        if(!MoveUsed && Math.Abs(move) > min)
        {
            MoveUsed = true;
            SelectItem(move);
        }
        else if(Math.Abs(move) < 0.9f - min)
        {
            MoveUsed = false;
        }

        // MoveUsed is set when a button is pressed. It is cleared below only once every
        // direction is released and the axis reads 0, so each press steps once.
        if(!MoveUsed)
        {
            if(!xScrollMenu)
            {
                // "Up" and "Left" call SelectItem(1), which moves back through the list, while
                // "Down" and "Right" call SelectItem(-1), which moves forward.
                MoveUsed = Input.GetButtonDown("Up") || Input.GetButtonDown("Down");

                if(Input.GetButtonDown("Up"))
                    SelectItem(1);
                if(Input.GetButtonDown("Down"))
                    SelectItem(-1);
            }
            else
            {
                MoveUsed = Input.GetButtonDown("Left") || Input.GetButtonDown("Right");

                if(Input.GetButtonDown("Left"))
                    SelectItem(1);
                if(Input.GetButtonDown("Right"))
                    SelectItem(-1);
            }
        }

        if(!Input.GetButton("Down") && !Input.GetButton("Up") && !Input.GetButton("Left") && !Input.GetButton("Right") && move == 0)
        {
            MoveUsed = false;
        }
    }


    //Android
    private bool _androidExiting;
    private void OnDialogClose(AndroidDialogResult result)
    {
        // Any result other than YES or NO leaves _androidExiting set, so Update stays blocked.
        if(result == AndroidDialogResult.YES)
            Application.Quit();
        else if(result == AndroidDialogResult.NO)
            _androidExiting = false;
    }

    public void ClearAllExceptMain()
    {
        // Each PopPanel call removes one entry while more than one remains, so the loop stops with
        // one panel left.
        while(panelStack.Count > 1)
        {
            PopPanel();
        }
    }

    public void ClearIngamePopUps()
    {
        // Each pass looks only at the current top, and it is popped when it is an EndScreen or
        // Pause panel.
        for(int i = 0; i < panelStack.Count; i++)
        {
            MenuPanel p = panelStack.Peek();

            if(p.Inputs.InMenu == InputMenu.EndScreen || p.Inputs.InMenu == InputMenu.Pause)
                panelStack.Pop();
        }
    }
}
