/*
 * Drives the player car along the generated track. Start loads the CarInfo asset named in
 * PlayerPrefs, then spawns the body, wheels, skidmarks and smoke, and reads the first two track
 * directions. Update runs a two-state machine: in MoveForward the car accelerates along the
 * current direction and is pulled to the row centre, and holding the button starts Drifting toward
 * the next direction. Releasing the button commits the turn. Leaving a Corner trigger advances the
 * track and allows the next turn, and touching a Wall ends the game through GameManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarController : MonoBehaviour {

	public TrackGenerator track;

	private CarInfo carInfo;
	private Skidmark[] skids;

	/// <summary>
	/// These are found by name on the spawned body. The front pair is steered, and a visual wheel
	/// is parented under each holder.
	/// </summary>
	private Transform FLWheel;	//wheel shape holders
	private Transform FRWheel;
	private Transform RLWheel;
	private Transform RRWheel;
	/// <summary>
	/// SetupWheels fills this in FL, RL, FR, RR order, and SpinWheels relies on indexes 0-1 being
	/// the left side and 2-3 the right.
	/// </summary>
	private Transform[] visualWheels = new Transform[4];
	private GameObject car;
	private Transform trans;
	/// <summary>
	/// Holds emitters for the driven wheels only: two for front- or rear-wheel drive, four for
	/// all-wheel drive.
	/// </summary>
	private List<ParticleSystem> smoke = new List<ParticleSystem>(4);

	private CarState state;
	private Vector3 currDirection;
	private Vector3 nextDirection;
	private Vector3 currentRowStartPos;
	private Quaternion targetBodyRotation;
	private Quaternion targetFLRotation;
	private Quaternion targetFRRotation;
	private float carRotationSpeed = 360;
	private float currentSpeed;
	private bool crashed = false;
	/// <summary>
	/// Goes false when a turn starts and true again when the car exits the next Corner trigger.
	/// While false it blocks a second turn and the lane-centring pull; it starts true so the first
	/// corner can be taken.
	/// </summary>
	private bool cornerPassed = true;


	/// <summary>
	/// The steps run in dependency order: the body must exist before its wheel holders can be
	/// found, and the smoke and the wheels attach to those holders.
	/// </summary>
	void Start ()
	{
		//assign components
		trans = GetComponent<Transform> ();
		if (track == null) Debug.LogError ("TrackGenerator script is not assigned to CarController");

		//init everything
		LoadCarInfo ();
		InstantiateCarModel ();
		GetWheelMountPoints ();
		GetSkidmarks ();
		GetSmoke ();
		SetupWheels ();

		//start car from center of the scene facing the first corner
		GetDirections ();
		currentRowStartPos = track.GetRowStartPosition (0);
		GameManager.instance.cam.RotateCam (currDirection, nextDirection);
		currentSpeed = 0;
	}

	void LoadCarInfo ()
	{
		// The value is a Resources path written by MainMenu.Play, made of the cars data folder
		// plus the asset name.
		string selectedCar = PlayerPrefs.GetString ("SelectedCar");
		carInfo = Resources.Load (selectedCar, typeof(CarInfo)) as CarInfo;
	}

	void GetDirections ()
	{
		currDirection = track.GetDirections (0);
		nextDirection = track.GetDirections (1);
	}


	void InstantiateCarModel ()
	{
			
		// Uses the prefab's own height together with the controller's x and z.
		car = Instantiate (carInfo.carBody, new Vector3 (trans.position.x, carInfo.carBody.transform.position.y, trans.position.z), trans.rotation) as GameObject;
		car.transform.SetParent (trans, false);
	}


	void GetWheelMountPoints ()
	{
		if (carInfo.carBody == null)
			Debug.LogError ("CarBody prefab is not assigned!");

		FLWheel = car.transform.FindChild ("FLWheel");
		FRWheel = car.transform.FindChild ("FRWheel");
		RLWheel = car.transform.FindChild ("RLWheel");
		RRWheel = car.transform.FindChild ("RRWheel");

		if (FLWheel == null || FRWheel == null || RLWheel == null || RRWheel == null)
			Debug.LogError ("Some of wheel holders cannot be found!");
	}

	void GetSkidmarks ()
	{
		// Searches this object and its children, which include the body spawned just before.
		skids = GetComponentsInChildren<Skidmark> ();
	}

	void GetSmoke ()
	{
		GameObject go = null;

		//check if car is FWD
		if (carInfo.drivetrain != Drivetrain.RearWheel) {
			go = Instantiate (Resources.Load ("Particles/Smoke"), FLWheel.position, Quaternion.identity) as GameObject;
			smoke.Add (go.GetComponent<ParticleSystem> ());
			go.transform.SetParent (FLWheel, true);

			go = Instantiate (Resources.Load ("Particles/Smoke"), FRWheel.position, Quaternion.identity) as GameObject;
			smoke.Add (go.GetComponent<ParticleSystem> ());
			go.transform.SetParent (FRWheel, true);
		}

		//check if car is RWD
		if (carInfo.drivetrain != Drivetrain.FrontWheel) {
			go = Instantiate (Resources.Load ("Particles/Smoke"), RRWheel.position, Quaternion.identity) as GameObject;
			smoke.Add (go.GetComponent<ParticleSystem> ());
			go.transform.SetParent (RRWheel, true);

			go = Instantiate (Resources.Load ("Particles/Smoke"), RLWheel.position, Quaternion.identity) as GameObject;
			smoke.Add (go.GetComponent<ParticleSystem> ());
			go.transform.SetParent (RLWheel, true);
		}

		// The emitters start off; only a drift turns them on.
		TurnSmoke (false);
	}

	//instantiate wheel model parts and attach them to wheel holders

	void SetupWheels ()
	{
		visualWheels [0] = (Instantiate (carInfo.wheelPrefab, FLWheel.position, FLWheel.rotation) as GameObject).transform;
		visualWheels [0].transform.SetParent (FLWheel);

		visualWheels [1] = (Instantiate (carInfo.wheelPrefab, RLWheel.position, RLWheel.rotation) as GameObject).transform;
		visualWheels [1].transform.SetParent (RLWheel);

		visualWheels [2] = (Instantiate (carInfo.wheelPrefab, FRWheel.position, FRWheel.rotation) as GameObject).transform;
		visualWheels [2].transform.SetParent (FRWheel);

		visualWheels [3] = (Instantiate (carInfo.wheelPrefab, RRWheel.position, RRWheel.rotation) as GameObject).transform;
		visualWheels [3].transform.SetParent (RRWheel);
	}

	void Update ()
	{
		//if car crashed abort
		if (crashed)
			return;

		//check if screen is touched or mouse clicked
		if (state == CarState.MoveForward) {
			if (Input.GetMouseButton (0) && cornerPassed) {
				//prevent another corner turn until car gets to the middle of the road
				cornerPassed = false;
				// Maps the 10-60 inspector range to 1/6-1, e.g. 30 gives 0.5. Front-wheel drive
				// then uses 1 - 0.5 = 0.5, so the body aims at next + 0.5·current and stops short
				// of the corner. Other drivetrains use -0.5, so the body aims at next -
				// 0.5·current and rotates past the corner. With 60, a front-drive body faces
				// exactly the next direction.
				float steerAngle = carInfo.steerAngle / 60;

				//car is not rotated on drift same as a final corner rotation angle
				if (carInfo.drivetrain == Drivetrain.FrontWheel)
					steerAngle = 1 - steerAngle;
				else
					steerAngle *= -1;
				
				//set target rotation angle for the car body & FL/FR wheels and start skidding
				targetBodyRotation = Quaternion.LookRotation (nextDirection + currDirection * (steerAngle), Vector3.up);
				// The front wheel holders aim straight at the next direction, while the body keeps
				// its drift offset.
				targetFLRotation = Quaternion.LookRotation (nextDirection, trans.up);
				targetFRRotation = Quaternion.LookRotation (-nextDirection, trans.up);

				Skidmarks (true);
				TurnSmoke (true);
				state = CarState.Drifting;
			}

			//always move forward
			MoveForward ();

			//spin wheels
			SpinWheels ();

		} else if (state == CarState.Drifting) {
			// A turn lasts as long as the press. On release each corner also costs 10% of speed,
			// e.g. 80 becomes 72.
			if (Input.GetMouseButtonUp (0)) {
				//update directions
				currDirection = nextDirection;
				// Index 2 is read because the track advances only later, when the car leaves the
				// corner trigger.
				nextDirection = track.GetDirections (2);

				//rotate camera view
				GameManager.instance.cam.RotateCam (currDirection, nextDirection);

				//set target rotation angle for final direction
				targetBodyRotation = Quaternion.LookRotation (currDirection, Vector3.up);

				//slow down a bit
				currentSpeed *= 0.9f;

				//back to normal
				Skidmarks (false);
				TurnSmoke (false);

				state = CarState.MoveForward;
			}

			//drift along one of the corners
			Drift ();

			//spin wheels
			SpinWheels ();
		}

		//rotate car towards target rotation angle
		trans.rotation = Quaternion.RotateTowards (trans.rotation, targetBodyRotation, Time.deltaTime * carRotationSpeed);
		// The front holders turn at a fixed 270 degrees per second and the body at
		// carRotationSpeed (360 by default). Both run in either state, so a rotation finishes even
		// after the state changes.
		FRWheel.rotation = Quaternion.RotateTowards (FRWheel.rotation, targetFRRotation, Time.deltaTime * 270);
		FLWheel.rotation = Quaternion.RotateTowards (FLWheel.rotation, targetFLRotation, Time.deltaTime * 270);
	}

	void MoveForward ()
	{
		// Speed rises by acceleration per second and is capped at topSpeed; e.g. acceleration 22
		// over a 0.02 s frame adds 0.44.
		currentSpeed += carInfo.acceleration * Time.deltaTime;
		if (currentSpeed >= carInfo.topSpeed)
			currentSpeed = carInfo.topSpeed;

		// The move is in world space, so the body's drift rotation never bends the path; the car
		// follows the track direction whichever way it faces.
		trans.Translate (currDirection * currentSpeed * Time.deltaTime, Space.World);

		// Skipped during a turn, because centring on the old row would pull the car off the
		// corner.
		if (cornerPassed)
			GuideCarToTheMiddle ();
	}



	void GuideCarToTheMiddle ()
	{
		if (cornerPassed) {
			float distanceToMoveTowardsTheCenter;
			// Ranges from 1 at rest to 2 at top speed, so faster cars recentre faster.
			float speedMultiplier = 1 + (currentSpeed / carInfo.topSpeed);

			// When travel is mostly along x, the lateral error is on z, and the reverse; only that
			// axis is pulled toward currentRowStartPos.
			if (Mathf.Abs (currDirection.x) > Mathf.Abs (currDirection.z)) {
				distanceToMoveTowardsTheCenter = Mathf.Abs (trans.position.z - currentRowStartPos.z);
				// The step is the remaining error times deltaTime times the multiplier, so the car
				// eases in. Example: 2 units off, a 0.02 s frame and half top speed move 2 × 0.02
				// × 1.5 = 0.06.
				trans.position = Vector3.MoveTowards (trans.position, new Vector3 (trans.position.x, trans.position.y, currentRowStartPos.z), distanceToMoveTowardsTheCenter * Time.deltaTime * speedMultiplier);
			} else {
				distanceToMoveTowardsTheCenter = Mathf.Abs (trans.position.x - currentRowStartPos.x);
				trans.position = Vector3.MoveTowards (trans.position, new Vector3 (currentRowStartPos.x, trans.position.y, trans.position.z), distanceToMoveTowardsTheCenter * Time.deltaTime * speedMultiplier);
			}
		}
	}

	void Drift ()
	{
		// During a drift the car still travels along the pre-turn direction, because currDirection
		// changes only on release.
		trans.Translate (currDirection * currentSpeed * Time.deltaTime, Space.World);

		// Grip acts as deceleration per second. Speed floors at 0, and there scoring and smoke
		// updates stop.
		currentSpeed -= carInfo.grip * Time.deltaTime;
		if (currentSpeed <= 0)
			currentSpeed = 0;
		else {
			// Score per frame is speed/10 × grip × deltaTime; e.g. speed 50, grip 22 and a 0.02 s
			// frame give 2.2 points.
			GameManager.instance.AddDriftScore (currentSpeed / 10 * carInfo.grip * Time.deltaTime);
			SmokeBasedOnSpeed ();
		}
	}

	void SpinWheels ()
	{
		// Left wheels (0, 1) and right wheels (2, 3) spin with opposite signs, at speed × 180
		// degrees per second.
		if (state == CarState.MoveForward) {
			for (int i = 0; i < 2; i++)
				visualWheels [i].Rotate (Vector3.right * currentSpeed * 180 * Time.deltaTime, Space.Self);
			
			for (int i = 2; i < 4; i++)
				visualWheels [i].Rotate (Vector3.right * currentSpeed * 180 * Time.deltaTime * -1, Space.Self);
			
		} else if (state == CarState.Drifting) {
			// In a drift only the driven wheels spin; all-wheel drive passes both checks and spins
			// all four.
			if (carInfo.drivetrain != Drivetrain.FrontWheel) {
				visualWheels [1].Rotate (Vector3.right * currentSpeed * 180 * Time.deltaTime, Space.Self);
				visualWheels [3].Rotate (Vector3.right * currentSpeed * 180 * Time.deltaTime * -1, Space.Self);
			}

			if (carInfo.drivetrain != Drivetrain.RearWheel) {
				visualWheels [0].Rotate (Vector3.right * currentSpeed * 180 * Time.deltaTime, Space.Self);
				visualWheels [2].Rotate (Vector3.right * currentSpeed * 180 * Time.deltaTime * -1, Space.Self);
			}

		}
	}

	void CrashCarAt (Vector3 crashPosition)
	{
		crashed = true;
		// Effects spawn midway between the contact point and the car, on the ground plane.
		crashPosition = (crashPosition + trans.position) / 2;
		crashPosition.y = 0f;

		currentSpeed = 0;

		Skidmarks (false);

		// GameOver turns off the camera chase so that LookAtThisPos takes effect; this object is
		// destroyed last.
		GameManager.instance.GameOver ();
		GameManager.instance.cam.LookAtThisPos (crashPosition);
		Instantiate (GameManager.instance.crashEffect, crashPosition, Quaternion.identity);
		Destroy (gameObject);
	}


	void Skidmarks (bool on)
	{
		if (skids.Length <= 0)
			return;
		
		for (int i = 0; i < skids.Length; i++)
			skids [i].emit = on;
	}

	void TurnSmoke (bool on)
	{
		// The emission module is a struct wrapper, so it is fetched into a local and then changed.
		for (int i = 0; i < smoke.Count; i++) {
			var emission = smoke [i].emission;
			emission.enabled = on;
		}
	}


	void SmokeBasedOnSpeed ()
	{
		// Smoke opacity follows the speed ratio, e.g. 50 of 100 gives alpha 0.5, so it fades as
		// grip slows the drift.
		float alpha = currentSpeed / carInfo.topSpeed;
		for (int i = 0; i < smoke.Count; i++) 
			smoke [i].startColor = new Color (1, 1, 1, alpha);
	}


	void OnCollisionEnter (Collision other)
	{
		if (other.gameObject.CompareTag ("Wall"))
			CrashCarAt (other.contacts [0].point);
	}

	void OnTriggerExit (Collider other)
	{
		// Leaving the trigger, not entering it, marks the corner done. The track advances, both
		// directions and the next row start are re-read, and turning and centring are enabled
		// again.
		if (other.CompareTag ("Corner")) {
			track.CornerPassed ();
			GetDirections ();
			currentRowStartPos = track.GetRowStartPosition (1);
			cornerPassed = true;
		}
	}
}
