/*
 * Data asset for one car: its drivetrain, body and wheel prefabs, and handling stats, read by
 * MainMenu and CarController.
 */
using UnityEngine;

[CreateAssetMenu]
public class CarInfo : ScriptableObject {

	[Header("Car Stats")]
	public Drivetrain drivetrain;

	[Header("Graphics")]
	public GameObject carBody;
	public GameObject wheelPrefab;

	public float acceleration = 22;
	public float topSpeed = 100;
	public float grip = 22; 

	[Range(10, 60)]
	public float steerAngle = 30;
}
