/*
 * Builds and queries per-player input bindings for three player slots. Each binding is stored as a
 * prefixed string ("KeyCode:..." or "Axis:+/-...") in a persistent setting and parsed into an
 * InputAdapter that reads Unity's Input API. Initialize must run first: it matches connected
 * joystick names against JoystickSetup regex patterns, hands joysticks to slots counting down from
 * the last slot, marks leftover slots unassigned, and fills slot 0 with a keyboard layout chosen
 * by system language. Every write to a persistent string is followed by re-parsing its adapter, so
 * the two parallel per-slot dictionaries stay in step. Queries either target one slot or combine
 * all slots.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using static Persistency;
using UnityEngine;
using Random = UnityEngine.Random;
using SystemLanguage = UnityEngine.SystemLanguage;

public class InputSetup : MonoBehaviour
{
    /// <summary>
    /// Number of player slots; persistentInputs, inputAdapters and inputPrefixes are all indexed by
    /// slot in 0..InputCounts-1.
    /// </summary>
    public static readonly int InputCounts = 3;
    /// <summary>
    /// Only the first MaxJoysticks names from Input.GetJoystickNames are tried for recognition, and
    /// Initialize caps the joystick list to this count as well.
    /// </summary>
    public static readonly int MaxJoysticks = 3;

    /// <summary>
    /// When false, GetAxisName and GetKeyCodeName skip the alias search and return the raw binding
    /// names.
    /// </summary>
    public bool usingAliases = true;

    /// <summary>
    /// Static settings shared by every InputSetup, each built from a string key and a default
    /// value; the two-element arrays hold a first and second variant of the same setting.
    /// </summary>
    public static readonly PersistentBool joystickAiming = new PersistentBool("JoystickAiming", false);
    public static readonly PersistentFloat[] joystickSensivities = new PersistentFloat[] { new PersistentFloat("JoystickSensivity", 1), new PersistentFloat("JoystickSensivity2", 1) };
    public static readonly PersistentFloat[] joystickRanges = new PersistentFloat[] { new PersistentFloat("JoystickRange", 0.75f), new PersistentFloat("JoystickRange2", 0.75f) };
    public static readonly PersistentBool[] characterMovements = new PersistentBool[] { new PersistentBool("CharacterMovement", false), new PersistentBool("CharacterMovement2", false) };
    public static readonly PersistentFloat lookAheadDistance = new PersistentFloat("LookAheadDistance", 3.5f);

	/// <summary>
	/// The slot index selects the prefix, so slot 1's Jump binding is stored under
	/// "InputSecondaryJump"; this array needs at least InputCounts entries.
	/// </summary>
	private static readonly string[] inputPrefixes = new string[] {"InputPrimary", "InputSecondary", "InputTertiary"};
	/// <summary>
	/// Every serialized binding begins with one of these two prefixes; ParseInputAdapter picks the
	/// adapter type by prefix and throws on anything else.
	/// </summary>
	private static readonly string KeyCodePrefix = "KeyCode:";
	private static readonly string AxisPrefix = "Axis:";
	
    /// <summary>
    /// Inspector-editable mapping from a directed axis string, such as "+Joystick X", to a display
    /// name; GetAxisName converts the axis to the matched joystick's number before comparing.
    /// </summary>
    [Serializable] public class AxisAlias
    {
        public string axis, alias;
    }

    /// <summary>
    /// Inspector-editable mapping from a generic joystick KeyCode to a display name; GetKeyCodeName
    /// shifts the key into the matched joystick's range before comparing.
    /// </summary>
    [Serializable] public class KeyCodeAlias
    {
        public KeyCode keyCode;
        public string alias;
    }

    /// <summary>
    /// One default binding in a JoystickSetup; isKey decides whether keyCode or axis is used, and
    /// the other field is ignored.
    /// </summary>
    [Serializable] public class InputAssignment
    {
        public InputType type;
        public bool isKey;
		public KeyCode keyCode;
        
		/** Either start with '-' or '+' */
		public string axis;
    }
	
	
	/** Contains all persistent inputs for each player. 
	 * Each time a value is changed we need to update the inputAdapters */
	private List<Dictionary<InputType, PersistentString>> persistentInputs;
	/** The actual input adapter for each persistent input */
	private List<Dictionary<InputType, InputAdapter>> inputAdapters;
	
	/// <summary>
	/// Checked in array order during recognition, so the first setup with a matching pattern wins.
	/// </summary>
	public JoystickSetup[] joystickSetups;
	/// <summary>
	/// Used for every joystick whose name matched no pattern.
	/// </summary>
	public JoystickSetup fallbackJoystickSetup;
	/// <summary>
	/// Keyed by position in Input.GetJoystickNames; only recognized joysticks get entries.
	/// </summary>
	public Dictionary<int, InputSetup.JoystickRecognition> recognizedJoysticks;

	/// <summary>
	/// Both lists are in ascending joystick index order, because RecognizeJoysticks walks the names
	/// from index 0.
	/// </summary>
	public List<int> recognizedJoystickIds;
	public List<int> unknownJoysickIds;

	/// <summary>
	/// Pairs a joystick's reported name with its matched setup and its position in
	/// Input.GetJoystickNames. ConvertKeyCode and ConvertAxisName turn that position into the
	/// Joystick1, Joystick2 numbering.
	/// </summary>
	public class JoystickRecognition
	{
		public string name;
		public JoystickSetup setup;
		public int index;
		
		public JoystickRecognition(string name, JoystickSetup setup, int index)
		{
			this.name = name;
			this.setup = setup;
			this.index = index;
		}
	}
	
	/// <summary>
	/// Rebuilds all recognition state from scratch, so entries from an earlier call do not survive.
	/// Joysticks past MaxJoysticks are left out of both id lists, but the log still lists every
	/// reported name.
	/// </summary>
	private void RecognizeJoysticks()
	{
		recognizedJoysticks = new Dictionary<int, JoystickRecognition>();

		recognizedJoystickIds = new List<int>();
		unknownJoysickIds = new List<int>();

		string[] joysticks = Input.GetJoystickNames();
		int joystickCount = joysticks.Length;
		
		// Limit the amount of recognized joysticks
		joystickCount = Math.Min(joystickCount, MaxJoysticks);
		
		for(int i = 0; i<joystickCount; i++)
		{
			TryRecognizeJoystickSetup(joysticks[i], i);
		}
		
		string message = joysticks.Length+" Joysticks Detected: ";
		foreach(string joystick in joysticks)
		{
			message += "\n"+joystick;
		}
		
		Debug.Log(message);
	}
	
	/// <summary>
	/// Regex.IsMatch finds the pattern anywhere in the name unless the pattern anchors itself.
	/// Setups for other platforms are skipped before their patterns are tried. The method returns
	/// after the first match, so a joystick is recorded under one setup only; with no match, its
	/// index goes to unknownJoysickIds instead.
	/// </summary>
	private bool TryRecognizeJoystickSetup(string joystickName, int joystickIndex)
	{
		// Try to match all Joysticks with a setup
		foreach(JoystickSetup setup in joystickSetups)
		{
			if(setup.IsPlatformSupported() == false)
				continue;
			
			// Look at all setup patterns
			string[] patterns = setup.patterns;
			foreach(string pattern in patterns)
			{
				if(Regex.IsMatch(joystickName, pattern))
				{
					Debug.Log("Recognized <b>"+joystickName+"</b> since it matched "+pattern);
					
					JoystickRecognition recognition = new JoystickRecognition(joystickName, setup, joystickIndex);
					recognizedJoysticks.Add(joystickIndex, recognition);

					recognizedJoystickIds.Add(joystickIndex);
					
					// We found a match. Continue for more
					return true;
				}
			}
		}

		// No match was found. We won't add a key
		Debug.LogWarning("Failed to recognize <b>"+joystickName+"</b>");

		unknownJoysickIds.Add(joystickIndex);

		return false;
	}


    /// <summary>
    /// Must run before the other queries, since the private slot dictionaries stay null until it
    /// runs. Each call creates fresh dictionaries, so every slot/type pair is added once per call
    /// and Dictionary.Add does not hit a duplicate.
    /// </summary>
    public void Initialize()
    {               
        // Populate recognized joysticks
        RecognizeJoysticks();

        // Create persistent inputs
		persistentInputs = new List<Dictionary<InputType, PersistentString>>();
		inputAdapters = new List<Dictionary<InputType, InputAdapter>>();
		
		for (int i = 0; i < InputCounts; i++)
		{
			persistentInputs.Add(new Dictionary<InputType, PersistentString>());
			inputAdapters.Add(new Dictionary<InputType, InputAdapter>());
		}

		// Find all joystick indices that should be assigned. The ones that are recognized go first,
		// then the unknown in addition
		List<int> joystickIndices = new List<int>();
		// Recognized joysticks take the higher slots first. With an unknown joystick at index 0
		// and a recognized one at index 1, the list is [1, 0], so joystick 1 gets slot 2 and
		// joystick 0 gets slot 1.
		joystickIndices.AddRange(recognizedJoystickIds);
		joystickIndices.AddRange(unknownJoysickIds);

		// Add joystick inputs
		int inputCount = joystickIndices.Count;
		
		// Just to make sure we don't add too many joysticks
		if(inputCount > MaxJoysticks)
		{
			Debug.LogWarning("Too many joysticks: "+inputCount);
			inputCount = MaxJoysticks;
		}
		
		for (int i = 0; i < inputCount; i++)
		{			
			// Trace with three slots: i = 0 gives slot 2, i = 1 gives slot 1, and i = 2 gives slot
			// 0 and stops. Slot 0 is thus kept for the keyboard, and at most two joysticks are
			// bound here.
			int inputIndex = InputCounts - 1 - i; // Start from last index (Should just gather and activate the remaining indices)
			if(inputIndex <= 0)
				break;

			int joystickIndex = joystickIndices[i];
			// A recognized joystick uses its matched setup; any other joystick uses
			// fallbackJoystickSetup with the same joystick index.
			if(recognizedJoystickIds.Contains(joystickIndex))
			{
				JoystickRecognition recognition = recognizedJoysticks[joystickIndex];
				AddJoystickInput(inputIndex, recognition.setup, joystickIndex);
			}
			else
			{
				AddJoystickInput(inputIndex, fallbackJoystickSetup, joystickIndex);
			}
		}

        // Add activate input indices as unassigned
        // Should count below remaining indices
        for (int i = inputCount; i < InputCounts; i++)
        {            
			// Continues the same countdown. With one joystick, i = 1 marks slot 1 unassigned and i
			// = 2 reaches slot 0 and stops; with three joysticks the loop does not run, because
			// inputCount already equals InputCounts.
			int inputIndex = InputCounts - 1 - i; // Start with the last index
			
			// If 0, skip
			if(inputIndex <= 0)
				break;

            AddUnassignedInput(inputIndex);
        }
        
		// Add default keyboard assignment
		if(Application.systemLanguage == SystemLanguage.French)
			SetFrenchKeyboardControls();
		else 
			SetEnglishKeyboardControls();
	}
	
	/** Returns either the original axis name or an alias, 
	 * if one has been set */
	private string GetAxisName(string axisName, bool positive)
	{
		// The sign comes first, matching the stored format after the "Axis:" prefix, e.g.
		// "+Joystick1 X".
		string directedAxisName = (positive ? "+" : "-")+axisName;
		if(usingAliases)
		{
			foreach(JoystickRecognition recognition in recognizedJoysticks.Values)
			{
				foreach (AxisAlias alias in recognition.setup.axisAliases)
				{
					string aliasedAxis = alias.axis;

					// An alias written as "+Joystick X" becomes "+Joystick1 X" for the joystick at
					// index 0, so it matches only that joystick's axis; the first match across
					// recognized joysticks wins.
					string convertedAxis = JoystickSetup.ConvertAxisName(aliasedAxis, recognition.index);

					if(convertedAxis == directedAxisName)
						return alias.alias;
				}
			}
		}
		
		// Without a matching alias, the directed name itself is shown, sign included.
		return directedAxisName;
	}
	
	/** Returns either the original key code or an alias, if one
	 * has been set for it. */
	private string GetKeyCodeName(KeyCode keyCode)
	{
		// Does this keycode have an alias ?
		if(usingAliases)
		{
			foreach(JoystickRecognition recognition in recognizedJoysticks.Values)
			{
				foreach (KeyCodeAlias alias in recognition.setup.keyCodeAliases)
				{
					KeyCode aliasedKeyCode = alias.keyCode;

					// Shifts a generic button into this joystick's KeyCode range (an offset of 20
					// per step, starting at 20 for index 0) before comparing, so aliases apply per
					// joystick.
					KeyCode convertedKey = JoystickSetup.ConvertKeyCode(aliasedKeyCode, recognition.index);
					if(convertedKey == keyCode)
						return alias.alias;
				}
			}
		}
		
		// Falls back to the enum member name, such as "Space".
		return keyCode.ToString();
	}
	
    /// <summary>
    /// The slot receives only the input types that the setup's assignments list.
    /// </summary>
    private void AddJoystickInput(int inputIndex, JoystickSetup setup, int joystickIndex)
    {
        // Look at all the setup assignments
        foreach (InputAssignment assignment in setup.assignments)
            AddInputAssignment(inputIndex, assignment, joystickIndex);

    }
    
    
    /// <summary>
    /// Key assignments are shifted into the joystick's button range. Axis assignments are split
    /// into sign and name, so "-Joystick Y" becomes a negative "Joystick1 Y" for joystick index 0
    /// through ConvertAxisName.
    /// </summary>
    private void AddInputAssignment(int inputIndex, InputAssignment assignment, int joystickIndex)
    {
        if (assignment.isKey)
        {
			KeyCode keyCode = assignment.keyCode;
			// Do we need to convert the keycode ?
			KeyCode convertedKeyCode = JoystickSetup.ConvertKeyCode(keyCode, joystickIndex);
				     
            AddPersistentKey(assignment.type, inputIndex, convertedKeyCode);
        }
        else
        {
            // Any first character other than '-' counts as positive, and Substring(1) always drops
            // that first character.
            bool postive = (assignment.axis[0] != '-');
            string axisName = assignment.axis.Substring(1);
            
            string convertedAxisName = JoystickSetup.ConvertAxisName(axisName, joystickIndex);
            
            AddPersistentAxis(assignment.type, inputIndex, convertedAxisName, postive);
        }
    }

    public bool HasRecognizedJoystick()
    {
        return recognizedJoysticks.Count > 0;
    }

    /** Returns true if the input is the same as the default settings */
    public bool UsesStandardKeyboardControls()
    {
        return HasCustomAssignment() == false;
    }
    

    /// <summary>
    /// Registers KeyCode.None for the same fifteen input types the keyboard layouts use, so lookups
    /// on an empty slot find an unassigned adapter rather than a missing key.
    /// </summary>
    private void AddUnassignedInput(int inputIndex)
    {
        AddPersistentKey(InputType.AttackPrimary, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.AttackSecondary, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.EquipPrimary, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.EquipSecondary, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.SwapHands, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.SwapSets, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.MoveLeft, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.MoveRight, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.MoveUp, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.MoveDown, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.Jump, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.Mutate, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.Escape, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.JoystickAimLeft, inputIndex, KeyCode.None);
        AddPersistentKey(InputType.JoystickAimUp, inputIndex, KeyCode.None);
    }
	
	/// <summary>
	/// Keyboard and mouse defaults always go to slot 0; the French layout differs only in
	/// EquipPrimary, MoveLeft and MoveUp.
	/// </summary>
	private void SetEnglishKeyboardControls()
	{		
		int i = 0;
		
		AddPersistentKey(InputType.AttackPrimary, i, KeyCode.Mouse0);
		AddPersistentKey(InputType.AttackSecondary, i, KeyCode.Mouse1);			
		AddPersistentKey(InputType.EquipPrimary, i, KeyCode.Q);
		AddPersistentKey(InputType.EquipSecondary, i, KeyCode.E);		
        AddPersistentKey(InputType.SwapHands, i, KeyCode.T);
	    AddPersistentKey(InputType.SwapSets, i, KeyCode.Tab);
		AddPersistentKey(InputType.MoveLeft, i, KeyCode.A);
		AddPersistentKey(InputType.MoveRight, i, KeyCode.D);
		AddPersistentKey(InputType.MoveUp, i, KeyCode.W);
		AddPersistentKey(InputType.MoveDown, i, KeyCode.S);
		AddPersistentKey(InputType.Jump, i, KeyCode.Space);
		AddPersistentKey(InputType.Mutate, i, KeyCode.M);
        AddPersistentKey(InputType.Escape, i, KeyCode.Escape);
        // The aim types are registered as unassigned, so HasMouseAssignment treats this slot as
        // aiming with the mouse.
        AddPersistentKey(InputType.JoystickAimLeft, i, KeyCode.None); // Unassigned
        AddPersistentKey(InputType.JoystickAimUp, i, KeyCode.None);
	}
	
	/// <summary>
	/// Same bindings as the English layout, with Q, A and W moved to A, Q and Z.
	/// </summary>
	private void SetFrenchKeyboardControls()
	{		
		int i = 0;
		
		AddPersistentKey(InputType.AttackPrimary, i, KeyCode.Mouse0);
		AddPersistentKey(InputType.AttackSecondary, i, KeyCode.Mouse1);			
		AddPersistentKey(InputType.EquipPrimary, i, KeyCode.A);
		AddPersistentKey(InputType.EquipSecondary, i, KeyCode.E);		
        AddPersistentKey(InputType.SwapHands, i, KeyCode.T);
	    AddPersistentKey(InputType.SwapSets, i, KeyCode.Tab);
		AddPersistentKey(InputType.MoveLeft, i, KeyCode.Q);
		AddPersistentKey(InputType.MoveRight, i, KeyCode.D);
		AddPersistentKey(InputType.MoveUp, i, KeyCode.Z);
		AddPersistentKey(InputType.MoveDown, i, KeyCode.S);
		AddPersistentKey(InputType.Jump, i, KeyCode.Space);
		AddPersistentKey(InputType.Mutate, i, KeyCode.M);
        AddPersistentKey(InputType.Escape, i, KeyCode.Escape);
        AddPersistentKey(InputType.JoystickAimLeft, i, KeyCode.None); // Unassigned
        AddPersistentKey(InputType.JoystickAimUp, i, KeyCode.None);
	}
	

    /** Returns true if the specified input has any joystick controls associated with the
     * joystick aim input types */
    public bool HasJoystickAimAssignment(int inputIndex)
    {
        // Are any aim input types assigned ?
        if (HasInputAssigned(InputType.JoystickAimLeft, inputIndex))
            return true;
        if (HasInputAssigned(InputType.JoystickAimUp, inputIndex))
            return true;

        return false;
    }

    /// <summary>
    /// Returns true when either aim type is unassigned, since aiming then falls back to the mouse.
    /// With both aim types bound, it returns true only if some binding in the slot is a mouse
    /// button, e.g. "KeyCode:Mouse0".
    /// </summary>
    public bool HasMouseAssignment(int inputIndex)
    {
        if (!HasInputAssigned(InputType.JoystickAimLeft, inputIndex))
            return true; // Is using mouse

        if (!HasInputAssigned(InputType.JoystickAimUp, inputIndex))
            return true; // Is also using mouse

        string mouseComparer = KeyCodePrefix + "Mouse";
        foreach (var pair in persistentInputs[inputIndex])
        {
            string value = pair.Value.value;
            if (value.StartsWith(mouseComparer))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Counts any binding that is not a joystick button, joystick axis, mouse button or
    /// KeyCode.None as a keyboard binding, so a slot made only of unassigned entries returns false.
    /// </summary>
    public bool HasKeyboardAssignment(int inputIndex)
    {
        // Exclude these
        string joystickKeyCodePrefix = KeyCodePrefix + "Joystick";
        string joystickXPrefix = AxisPrefix + "+" + "Joystick";
        string joystickYPrefix = AxisPrefix + "-" + "Joystick";
        string mouseKeyCodePrefix = KeyCodePrefix + "Mouse";
        // Concatenating the enum gives "KeyCode:None", the same string that
        // KeyCodeInput.GetValueAsString produces for an unassigned key.
        string noKey = KeyCodePrefix + KeyCode.None;

        foreach (var pair in persistentInputs[inputIndex])
        {
            string value = pair.Value.value;
            
            // Ignore mouse or joystick
            if (value.StartsWith(joystickKeyCodePrefix))
                continue;

            if (value.StartsWith(joystickXPrefix))
                continue;

            if (value.StartsWith(joystickYPrefix))
                continue;

            if (value.StartsWith(mouseKeyCodePrefix))
                continue;
            
            if (value.StartsWith(noKey))
                continue;
            
            // The input is set to anything else. Consider it a keyboard assignment.
            return true;
        }
        

        return false;
    }
    
    
    public bool HasJoystickAssignment(int inputIndex, int joystickIndex)
    {
        // Joystick index 0 maps to "Joystick1", so the matches are "KeyCode:Joystick1...",
        // "Axis:+Joystick1..." and "Axis:-Joystick1...".
        string joystickName = "Joystick" + (joystickIndex+1);
        
        // We need to check for joystick assignment or joystick axes on any inputs
        string joystickKeyCodePrefix = KeyCodePrefix + joystickName;
        string joystickXPrefix = AxisPrefix + "+" + joystickName;
        string joystickYPrefix = AxisPrefix + "-" + joystickName;

        foreach (var pair in persistentInputs[inputIndex])
        {
            string value = pair.Value.value;

            if (value.StartsWith(joystickKeyCodePrefix))
                return true;

            if (value.StartsWith(joystickXPrefix))
                return true;
            
            if (value.StartsWith(joystickYPrefix))
                return true;
        }

        return false;
    }

    public void ResetInput(InputType inputType, int inputIndex)
    {
        // Clear the persistent value
        GetPersistentInput(inputType, inputIndex).Reset();

        // Re-parsing after the reset makes the adapter reflect the restored value instead of the
        // old binding.
        ParseInputAdapter(inputType, inputIndex);
    }

    /// <summary>
    /// Replaces the slot's adapter with one parsed from the current persistent string; the indexer
    /// assignment overwrites an existing adapter instead of throwing.
    /// </summary>
    private void ParseInputAdapter(InputType inputType, int inputIndex)
    {
        Dictionary<InputType, InputAdapter> slotAdapters = inputAdapters[inputIndex];

        // Parse the persistent input into the input adapter dictionary
        string value = GetPersistentInput(inputType, inputIndex).value;
        slotAdapters[inputType] = ParseInputAdapter(this, value);
    }
	
	
	private void AddPersistentKey(InputType inputType, int inputIndex, KeyCode keyCode)
	{
		// Produces strings such as "KeyCode:Mouse0" from the enum member name.
		string value = KeyCodePrefix+keyCode;
		AddPersistentInput(inputType, inputIndex, value);
	}
	
	private void AddPersistentAxis(InputType inputType, int inputIndex, string axisName, bool positive)
	{
		string value = AxisInput.GetValueAsString(axisName, positive);
		AddPersistentInput(inputType, inputIndex, value);
	}
	
	/// <summary>
	/// Dictionary.Add throws if this slot already holds the input type, so each type can be
	/// registered only once per slot per Initialize. The adapter is parsed right away, so
	/// GetInputAdapter works for the new type.
	/// </summary>
	private void AddPersistentInput(InputType inputType, int inputIndex, string value)
	{
		string prefix = inputPrefixes[inputIndex];
		string key = prefix+inputType;
		
		Dictionary<InputType, PersistentString> inputs = persistentInputs[inputIndex];
		inputs.Add(inputType, new PersistentString(key, value));        

        // We also need to parse this one, so it's ready for use
        ParseInputAdapter(inputType, inputIndex);
	}
	
	
	/// <summary>
	/// Throws KeyNotFoundException if the slot never registered this input type, e.g. a type
	/// missing from a joystick setup's assignments.
	/// </summary>
	public PersistentString GetPersistentInput(InputType inputType, int inputIndex)
	{
		Dictionary<InputType, PersistentString> inputDictionary = persistentInputs[inputIndex];
		return inputDictionary[inputType];
	}

    /// <summary>
    /// Sums the aim axes over every slot through GetInputValue, then negates the horizontal,
    /// because it is read as "aim left": a left value of 1 gives x = -1.
    /// </summary>
    public Vector2 JoystickAimPosition()
    {
        float horizontal = GetInputValue(InputType.JoystickAimLeft);
        float vertical = GetInputValue(InputType.JoystickAimUp);

        return new Vector2(-horizontal, vertical);
    }

    /// <summary>
    /// Single-slot version, with the horizontal negated the same way.
    /// </summary>
    public Vector2 JoystickAimPosition(int inputIndex)
    {
        float horizontal = GetInputValue(InputType.JoystickAimLeft, inputIndex);
        float vertical = GetInputValue(InputType.JoystickAimUp, inputIndex);

        return new Vector2(-horizontal, vertical);
    }

    public bool UsesJoystickAiming()
    {
        return joystickAiming.value;
    }

    /** Builds an axis string from the given axisName and sign. The sign is used
     * to pick the + or -. For instance, setting an axis to "Joystick1 X" with a negative sign
     * will assign the joystick as "-Joystick1 X". */
    public void SetInputAxis(InputType inputType, string axisName, float sign, int inputIndex)
    {
        // A sign of exactly 0 counts as positive.
        bool positive = sign >= 0;
        string axisValue = AxisInput.GetValueAsString(axisName, positive);
        // Writing the value stores the binding, and the adapter is then re-parsed so the change
        // takes effect at once.
        GetPersistentInput(inputType, inputIndex).value = axisValue;

        ParseInputAdapter(inputType, inputIndex);
    }

    public void SetInputKeycode(InputType inputType, KeyCode keyCode, int inputIndex)
    {
        // Translate escape to 0
        if(keyCode == KeyCode.Escape)
            keyCode = KeyCode.None;

        // Because of the translation above, pressing Escape clears the binding to "KeyCode:None".
        string value = KeyCodeInput.GetValueAsString(keyCode);        
        GetPersistentInput(inputType, inputIndex).value = value;

        ParseInputAdapter(inputType, inputIndex);
    }

    /** Returns true if this inputType is assigned to any inputIndex. False if it's
     * never set */
    public bool HasInputAssigned(InputType inputType)
    {
        // Check all indices
        for (int inputIndex = 0; inputIndex < InputCounts; inputIndex++)
        {
            // Stops at the first slot where the type is bound.
            if (HasInputAssigned(inputType, inputIndex))
                return true;
        }

        return false;
    }
    
	
    public bool HasInputAssigned(InputType inputType, int inputIndex)
    {
        InputAdapter inputAdapter = GetInputAdapter(inputType, inputIndex);
        return IsAssigned(inputAdapter);
    }


    /// <summary>
    /// AxisInput adapters always count as assigned; KeyCodeInput adapters count as assigned only
    /// when their key is not KeyCode.None.
    /// </summary>
    private bool IsAssigned(InputAdapter inputAdapter)
    {
        return inputAdapter.IsUnassigned() == false;
    }

    /// <summary>
    /// Returns true as soon as any persistent string in any slot reports IsAssigned;
    /// UsesStandardKeyboardControls returns the opposite.
    /// </summary>
    public bool HasCustomAssignment()
    {
        // Go over persistent inputs
        foreach (Dictionary<InputType,PersistentString> persistents in persistentInputs)
        {
            foreach (KeyValuePair<InputType, PersistentString> pair in persistents)
            {
                if (pair.Value.IsAssigned())
                    return true;
            }
        }        
        
        return false;
    }

    /** Checks if the specified input type, on the given input index, overlaps any
     * other inputs.
     * Returns true if there are conflicting values. False if it has a unique value */
    public bool HasOverlappingAssignment(InputType inputType, int inputIndex)
    {        
		// Abort if this input is not assigned
        InputAdapter inputAdapter = GetInputAdapter(inputType, inputIndex);
        if (IsAssigned(inputAdapter) == false)
            return false;

		// This string form, e.g. "KeyCode:Space" or "Axis:-Joystick1 Y", is what gets compared
		// below.
		string inputKeyCode = inputAdapter.ToString();
		
		// Abort if this input is assigned to KeyCode:0 -- unassigned
		if(inputKeyCode == KeyCodeInput.GetValueAsString(KeyCode.None))
			return false;

        // Go over each specific input assignment
        foreach (Dictionary<InputType, InputAdapter> slotAdapters in inputAdapters)
        {
            foreach (KeyValuePair<InputType, InputAdapter> pair in slotAdapters)
            {
                // Checks every slot, not only inputIndex, so the same key bound in two players'
                // slots counts as an overlap.
                InputAdapter adapterToCompare = pair.Value;

                // Compare references
                if (adapterToCompare == inputAdapter)
                    continue; // We don't really care about it

                // Compare string versions
                if (adapterToCompare.ToString() == inputKeyCode)
                    return true; // This overlaps with another input type
            }
        }
        
        return false; //No overlapping values found
    }
	
	
	/** Returns either the original axis name or an alias, 
	 * if one has been set */
	public string GetInputName(InputType inputType, int inputIndex)
	{
        // The alias lookup happens inside the adapter, through GetAxisName or GetKeyCodeName.
        InputAdapter inputAdapter = GetInputAdapter(inputType, inputIndex);
        return inputAdapter.GetInputName();
	}

    public InputAdapter GetInputAdapter(InputType inputType, int inputIndex)
    {
        Dictionary<InputType, InputAdapter> slotAdapters = inputAdapters[inputIndex];
        return slotAdapters[inputType];
    }

    /// <summary>
    /// Returns true if any slot reports the input as active.
    /// </summary>
    public bool GetInputState(InputType inputType)
    {
        for (int i = 0; i < InputCounts; i++)
        {
            InputAdapter input = inputAdapters[i][inputType];
            if (input.GetInputState())
                return true;
        }

        return false;
    }

    public bool GetInputState(InputType inputType, int inputIndex)
    {
        Dictionary<InputType,InputAdapter> slotAdapters = inputAdapters[inputIndex];
        InputAdapter inputAdapter = slotAdapters[inputType];
        return inputAdapter.GetInputState();
    }


    /** Returns only positive input values */
    public float GetInputValuePositive(InputType inputType)
    {
        // Each slot is clamped at zero before summing, so a negative value in one slot does not
        // cancel a positive one in another.
        float result = 0;
        for (int i = 0; i < InputCounts; i++)
		{
			result += GetInputValuePositive(inputType, i);
		}
        
        return result;
    }

    public float GetInputValuePositive(InputType inputType, int inputIndex)
    {
        float value = GetInputValue(inputType, inputIndex);
        return Mathf.Max(0, value);
    }

    /// <summary>
    /// Sums every slot, so the result can exceed 1 in magnitude: two slots each pressing a key
    /// bound to the type give 2.
    /// </summary>
    public float GetInputValue(InputType inputType)
    {
        float result = 0;
        for (int i = 0; i < InputCounts; i++)
        {
            result += GetInputValue(inputType, i);
        }

        return result;

    }

    public float GetInputValue(InputType inputType, int inputIndex)
    {
        // Throws KeyNotFoundException if this slot has no entry for the type.
        InputAdapter inputAdapter = inputAdapters[inputIndex][inputType];
        return inputAdapter.GetInputValue();
    }
	
	/// <summary>
	/// Dispatches on the stored prefix; a string with neither prefix throws a UnityException.
	/// </summary>
	private InputAdapter ParseInputAdapter(InputSetup inputSetup, string value)
	{
		if(value.StartsWith(KeyCodePrefix))
		{
			return KeyCodeInput.Parse(inputSetup, value);
		}
		
		if(value.StartsWith(AxisPrefix))
		{
			return AxisInput.Parse(inputSetup, value);
		}
		
		throw new UnityException("Unknown input prefix for: "+value);
	}
	
	/** All input adapters must have a parsing method */
	public interface InputAdapter
	{
		bool GetInputState();

		string GetInputName();
		
		float GetInputValue();

        bool IsUnassigned();

	}

    /// <summary>
    /// Reads a Unity input axis in one direction; the negative direction flips the sign, so pushing
    /// the bound way yields a positive value.
    /// </summary>
    public class AxisInput : InputAdapter
	{
		public string name;
		public bool positive;
		
		protected readonly InputSetup inputSetup;

        public AxisInput(InputSetup inputSetup, string name, bool positive)
		{
			this.inputSetup = inputSetup;
			this.name = name;
			this.positive = positive;
		}
		
		/** Expects a value in the format of Axis:[+-]axisName */
		public static InputSetup.AxisInput Parse(InputSetup inputSetup, string value)
		{
			// For "Axis:-Joystick1 Y", the character after the 5-character prefix is '-', so
			// positive is false and the name is "Joystick1 Y".
			string axisName = value.Substring(AxisPrefix.Length+1);
			bool positive = value.Substring(AxisPrefix.Length, 1) != "-";
			return new InputSetup.AxisInput(inputSetup, axisName, positive);
		}
		
		public bool GetInputState()
		{		
			// The state is active only past half deflection in the bound direction; values between
			// -0.5 and 0.5 read as released.
			if(positive)
				return Input.GetAxis(name) > 0.5f;
			
			return Input.GetAxis(name) < -0.5f;
		}
		
		public float GetInputValue()
		{
			if(positive)
				return Input.GetAxis(name);
			
			return -Input.GetAxis(name);
		}
		
		public override string ToString()
		{
			return GetValueAsString(name, positive);
		}

        /// <summary>
        /// An axis binding never reports itself as unassigned.
        /// </summary>
        public bool IsUnassigned()
        {
            return false;
        }

        public string GetInputName()
		{
			return inputSetup.GetAxisName(name, positive);
		}
		
		public static string GetValueAsString(string axisName, bool positive)
		{
			string postiveString = (positive ? "+" : "-");			
			return AxisPrefix+postiveString+axisName;
		}
	}
	
    /// <summary>
    /// Reads a single key or button; its value is 1 while held and 0 otherwise.
    /// </summary>
    public class KeyCodeInput : InputAdapter
	{
		public KeyCode keyCode;
		
		protected readonly InputSetup inputSetup;

        public KeyCodeInput(InputSetup inputSetup, KeyCode keyCode)
		{
			this.inputSetup = inputSetup;
			this.keyCode = keyCode;
		}
		
		public static InputSetup.KeyCodeInput Parse(InputSetup inputSetup, string value)
		{
			string keyCodeValue = value.Substring(KeyCodePrefix.Length);
			// Enum.Parse throws ArgumentException when the text after "KeyCode:" is not a KeyCode
			// member name.
			KeyCode keyCode = (KeyCode)Enum.Parse(typeof(KeyCode), keyCodeValue);
			return new InputSetup.KeyCodeInput(inputSetup, keyCode);
		}
		
		public bool GetInputState()
		{
			return Input.GetKey(keyCode);
		}

        
		public float GetInputValue()
		{
			return (GetInputState() ? 1 : 0);
		}
		
		public string GetInputName()
		{
			return inputSetup.GetKeyCodeName(keyCode);
		}

        /// <summary>
        /// KeyCode.None marks an empty entry, as written by AddUnassignedInput and by
        /// SetInputKeycode for Escape.
        /// </summary>
        public bool IsUnassigned()
        {
            return keyCode == KeyCode.None;
        }

        public override string ToString()
		{
			return GetValueAsString(keyCode);
		}
		
		public static string GetValueAsString(KeyCode keyCode)
		{
			return KeyCodePrefix+keyCode;
		}
	}

}
