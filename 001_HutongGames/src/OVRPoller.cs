/*
 * Polls three input types (gamepad, touch, Gear VR controller) through one callback per
 * InputRequest and turns raw held states into per-frame down and up edges. The constructor builds
 * one PollData per request per type and caches the values in arrays, so Update can loop over them
 * by index. Update must run once per frame before any Get, GetDown or GetUp query, because those
 * only read what the last poll stored. Only the Gear VR controller fills rotation and position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OVRPoller {

	/// <summary>
	/// True when SystemInfo.deviceModel equals either of two exact names or contains a given
	/// substring. It holds no state.
	/// </summary>
	public static bool IsOculusGo {
		get {
			string deviceName = SystemInfo.deviceModel;
			return (deviceName == "Oculus Go" || deviceName == "Oculus Pacific" || deviceName.Contains("Mi v"));
		}
	}

    public class PollDataDictionary
    {
        /// <summary>
        /// Maps each InputRequest to its PollData; inputsAsArray holds the same PollData objects in
        /// enumeration order so Update can loop over them.
        /// </summary>
        Dictionary<InputRequest, OVRPoller.PollData> inputs;
        PollData[] inputsAsArray;

        public PollDataDictionary(Dictionary<InputRequest, OVRPoller.PollData> inputs)
        {
            this.inputs = inputs;

            int i = 0;
            inputsAsArray = new PollData[inputs.Count];
            foreach (KeyValuePair<InputRequest, PollData> entry in inputs)
            {
                inputsAsArray[i] = entry.Value;
                ++i;
            }
        }

        public void Update()
        {
            for (int i = 0; i < inputsAsArray.Length; ++i)
                inputsAsArray[i].PollInput();
        }

        public PollData GetInputData(InputRequest request)
        {
            return inputs[request];
        }

        public bool HasAnyInput()
        {
            // Reads held for the requests whose enum values are 0 through 4. A value with no entry
            // throws KeyNotFoundException from the dictionary indexer.
            for (int i = 0; i < 5; ++i)
                if (inputs[(InputRequest)i].held) return true;
            return false;
        }
    }

	public class PollData
	{
		public bool up = false;
		public bool down = false;
		public bool held = false;
		public bool heldLastFrame = false;
		public Quaternion rotation;
        public Vector3 position = new Vector3();

        Action<PollData> pollInput;

		public PollData(Action<PollData> pollInput)
		{
			this.pollInput = pollInput;
		}

        /// <summary>
        /// Runs the callback to refresh held, then derives the edges. Example: held false, true,
        /// true gives down on the second poll only, and true then false gives up on that poll.
        /// heldLastFrame is updated last, so both edges read the previous value.
        /// </summary>
        public void PollInput() {
            pollInput.Invoke(this);
            down = held && !heldLastFrame;
            up = !held && heldLastFrame;
            heldLastFrame = held;
        }
	}

	Dictionary<PlayerController.InputType, PollDataDictionary> allControllers = new Dictionary<PlayerController.InputType, PollDataDictionary>();
    PollDataDictionary[] allControllersAsArray;

	public OVRPoller()
	{
		Dictionary<InputRequest, PollData> gamepad = new Dictionary<InputRequest, PollData>();

		// Gamepad buttons use Input.GetButton with names that must exist in the Input Manager;
		// Unity throws ArgumentException for a name that is not set up.
		gamepad.Add(InputRequest.primary, new PollData(
            (curData) => {
				curData.held = Input.GetButton("Android:Joy 1:Button A");
			}));
		gamepad.Add(InputRequest.secondary, new PollData(
            (curData) => {
                curData.held = Input.GetButton("Android:Joy 1:Right Shoulder") ||
						Input.GetButton("Android:Joy 1:Left Shoulder");
			}));
		gamepad.Add(InputRequest.back, new PollData(
            (curData) => {
				curData.held = Input.GetButton("Android:Joy 1:Start");
			}));
		// Empty callbacks: gamepad rotation and position keep their initial values, a zero
		// quaternion and a zero vector.
		gamepad.Add(InputRequest.rotation, new PollData(
            (curData) => {
			}));
		gamepad.Add(InputRequest.position, new PollData(
            (curData) => {
			}));

		allControllers.Add(PlayerController.InputType.GamePad, new PollDataDictionary(gamepad));


		Dictionary<InputRequest, PollData> touch = new Dictionary<InputRequest, PollData>();

		// Mouse click - I M P O R T A N T!!
		// Escape - back

        
		touch.Add(InputRequest.primary, new PollData(
            (curData) => {
				curData.held = Input.GetMouseButton(0);
			}));
		touch.Add(InputRequest.secondary, new PollData(
            (curData) => {
				// Touch has no secondary input; held is forced false on every poll, so its down
				// and up never fire.
				curData.held = false;
			}));
		touch.Add(InputRequest.back, new PollData(
            (curData) => {
				curData.held = Input.GetKey(KeyCode.Escape);
			}));
		touch.Add(InputRequest.rotation, new PollData(
            (curData) => {
			}));
		touch.Add(InputRequest.position, new PollData(
            (curData) => {
			}));

		allControllers.Add(PlayerController.InputType.Touch, new PollDataDictionary(touch));


		Dictionary<InputRequest, PollData> gearController = new Dictionary<InputRequest, PollData>();

		// Orange button (touchpad click) - I M P O R T A N T !!
		// Bottom trigger (IndexTrigger) - I M P O R T A N T !!
		// Back button - back

		gearController.Add(InputRequest.primary, new PollData(
            (curData) => {
				// Each button request ORs the left and right tracked remotes, so a controller in
				// either hand works.
				curData.held = OVRInput.Get(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.LTrackedRemote) ||
						OVRInput.Get(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.RTrackedRemote);
			}));
		gearController.Add(InputRequest.secondary, new PollData(
            (curData) => {
				curData.held = OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.LTrackedRemote) ||
						OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.RTrackedRemote);
			}));
		gearController.Add(InputRequest.back, new PollData(
            (curData) => {
				curData.held = OVRInput.Get(OVRInput.Button.Back, OVRInput.Controller.LTrackedRemote) ||
						OVRInput.Get(OVRInput.Button.Back, OVRInput.Controller.RTrackedRemote) ||
						Input.GetKey(KeyCode.Escape);
			}));
		gearController.Add(InputRequest.rotation, new PollData(
            (curData) => {
				// The right remote takes precedence. When neither is connected, the previous
				// rotation is kept rather than cleared.
				if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote)) {
                    curData.rotation = OVRInput.GetLocalControllerRotation(OVRInput.Controller.RTrackedRemote);
                } else if (OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote)) {
                    curData.rotation = OVRInput.GetLocalControllerRotation(OVRInput.Controller.LTrackedRemote);
                }
			}));
		gearController.Add(InputRequest.position, new PollData(
            (curData) => {
				// Same right-first order as rotation; with no remote connected, the last position
				// stays.
				if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote)) {
                    curData.position = OVRInput.GetLocalControllerPosition(OVRInput.Controller.RTrackedRemote);
                } else if (OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote)) {
                    curData.position = OVRInput.GetLocalControllerPosition(OVRInput.Controller.LTrackedRemote);
                }
			}));
		
		allControllers.Add(PlayerController.InputType.GearVRController, new PollDataDictionary(gearController));

        // Built after all three Add calls, so the array covers every input type.
        allControllersAsArray = new PollDataDictionary[allControllers.Count];
        int j = 0;
        foreach (KeyValuePair<PlayerController.InputType, PollDataDictionary> entry in allControllers)
        {
            allControllersAsArray[j] = entry.Value;
            ++j;
        }
    }

    /// <summary>
    /// Polls every input type, not only the active one, so each type's edge state stays current.
    /// </summary>
    public void Update() {
        for (int i = 0; i < allControllersAsArray.Length; ++i)
            allControllersAsArray[i].Update();
    }

	/// <summary>
	/// Get and the other getters below only look up the last polled values; an input type with no
	/// entry throws KeyNotFoundException.
	/// </summary>
	public bool Get (PlayerController.InputType inputType, InputRequest request) {
		return allControllers[inputType].GetInputData(request).held;
	}

	public bool GetDown (PlayerController.InputType inputType, InputRequest request) {
		return allControllers[inputType].GetInputData(request).down;
	}

	public bool GetUp (PlayerController.InputType inputType, InputRequest request) {
		return allControllers[inputType].GetInputData(request).up;
	}

	public Quaternion GetRotation (PlayerController.InputType inputType, InputRequest request) {
		return allControllers[inputType].GetInputData(request).rotation;
	}

    public Vector3 GetPosition(PlayerController.InputType inputType, InputRequest request)
    {
        return allControllers[inputType].GetInputData(request).position;
    }

	public bool HasAnyInput(PlayerController.InputType inputType) {
		return allControllers[inputType].HasAnyInput();
	}
}
