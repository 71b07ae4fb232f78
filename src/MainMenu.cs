/*
 * Car selection menu. Awake loads every CarInfo under carsDataFolder, builds an inactive preview
 * model for each, scales the stat sliders to the fleet's range and shows the first car. ScrollCar
 * cycles the selection with wraparound, hiding the previous model, showing the new one and
 * refreshing icons and sliders. Play stores the chosen asset's path in PlayerPrefs for
 * CarController and loads the race scene. Start counts menu openings across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    [Header("UI Stuff")]
    public GameObject fwdIcon;
    public GameObject rwdIcon;
    public Slider topSpeedSlider;
    public Slider accelSlider;
    public Slider gripSlider;
    public Text highscoreText;

    /// <summary>
    /// currentCar indexes both cars and carModels, which LoadAllCars fills in step; lastCar is the
    /// model that the next ShowCar hides.
    /// </summary>
    private int currentCar;
    private int lastCar;

    public string sceneName = "DriftStage";
    public string carsDataFolder = "CarsData/";

    private List<CarInfo> cars = new List<CarInfo>();
    private List<GameObject> carModels = new List<GameObject>();

    void Awake()
    {
        ShowBestScore();

        LoadAllCars();

        // With no cars, the sliders and preview are left untouched instead of indexing into empty
        // lists.
        if (cars.Count <= 0)
            return;

        SetSliderMinMaxValues();

        // On the first show lastCar and currentCar are both 0, so the same model is hidden and
        // then shown.
        ShowCar();
    }
    /// <summary>
    /// Static, so the count persists across scene loads: the first opening calls ShowPopWindow and
    /// the third calls ShowInterstitial.
    /// </summary>
    static int openTotals = 0;

    void Start()
    {
        openTotals++;

        if (openTotals == 1)
        {
            ZyManager.ShowPopWindow ();
        }
        else if (openTotals == 3)
        {
            ZYADManager.instance.ShowInterstitial();
        }
    }

    private  void showAd()
    {
       
    }

    private void showPop()
    {
       
    }


    public void ScrollCar(int direction)
    {
        lastCar = currentCar;
        // One wrap adjustment covers steps no larger than the count; with three cars, 2 + 1 = 3
        // becomes 0 and 0 - 1 becomes 2.
        currentCar += direction;

        if (currentCar >= cars.Count)
            currentCar -= cars.Count;
        else if (currentCar < 0)
            currentCar += cars.Count;

        ShowCar();
    }

    void ShowCar()
    {
        carModels[lastCar].SetActive(false);
        carModels[currentCar].SetActive(true);

        ShowCarStats();
    }


    void SetSliderMinMaxValues()
    {
        //set base values
        float maxAccel = cars[0].acceleration;
        float maxTopSpeed = cars[0].topSpeed;
        float maxGrip = cars[0].grip;

        float minAccel = cars[0].acceleration;
        float minTopSpeed = cars[0].topSpeed;
        float minGrip = cars[0].grip;

        // With one car there is nothing to compare, and the sliders keep the limits set on them.
        if (cars.Count <= 1)
            return;

        //search for min - max values in the cars list
        for (int i = 1; i < cars.Count; i++)
        {
            if (cars[i].acceleration > maxAccel)
                maxAccel = cars[i].acceleration;

            if (cars[i].topSpeed > maxTopSpeed)
                maxTopSpeed = cars[i].topSpeed;

            if (cars[i].grip > maxGrip)
                maxGrip = cars[i].grip;

            //--------- MINIMUM VALUES CHECK ---------

            if (cars[i].acceleration < minAccel)
                minAccel = cars[i].acceleration;

            if (cars[i].topSpeed < minTopSpeed)
                minTopSpeed = cars[i].topSpeed;

            if (cars[i].grip < minGrip)
                minGrip = cars[i].grip;
        }

        // The maximums put the best car in each stat at a full slider. The minimums sit 20% below
        // the lowest car so the weakest still shows a partial bar; e.g. a lowest acceleration of
        // 20 gives minValue 16.
        accelSlider.maxValue = maxAccel;
        topSpeedSlider.maxValue = maxTopSpeed;
        gripSlider.maxValue = maxGrip;

        //give more clarity to sliders - cuz I want to show the best car when selected on 100%
        accelSlider.minValue = minAccel - (0.2f * minAccel);
        topSpeedSlider.minValue = minTopSpeed - (0.2f * minTopSpeed);
        gripSlider.minValue = minGrip - (0.2f * minGrip);

    }

    void ShowCarStats()
    {
        fwdIcon.SetActive(false);
        rwdIcon.SetActive(false);

        // All-wheel drive lights both icons; any other value leaves both off.
        switch (cars[currentCar].drivetrain)
        {
            case Drivetrain.FrontWheel:
                fwdIcon.SetActive(true);
                break;

            case Drivetrain.RearWheel:
                rwdIcon.SetActive(true);
                break;

            case Drivetrain.AllWheel:
                rwdIcon.SetActive(true);
                fwdIcon.SetActive(true);
                break;
        }

        // The raw stats are read against the ranges set in SetSliderMinMaxValues.
        accelSlider.value = cars[currentCar].acceleration;
        topSpeedSlider.value = cars[currentCar].topSpeed;
        gripSlider.value = cars[currentCar].grip;
    }

    void ShowBestScore()
    {
        highscoreText.text = PlayerPrefs.GetFloat("DriftScore").ToString("F0");
    }

    void LoadAllCars()
    {
        Object[] loadedCars = Resources.LoadAll(carsDataFolder, typeof(CarInfo));

        if (loadedCars == null)
        {
            Debug.Log("Could not load any cars");
            return;
        }

        for (int i = 0; i < loadedCars.Length; i++)
        {
            // cars starts empty, so index i is the entry just added.
            cars.Add(loadedCars[i] as CarInfo);
            LoadCarModel(cars[i]);
        }
    }

    void LoadCarModel(CarInfo info)
    {
        // Each preview gets a wheel instance under each of the four named holders, as SetupWheels
        // does in the race.
        GameObject model = Instantiate<GameObject>(info.carBody);
        Transform wheel = model.transform.FindChild("FLWheel");

        (Instantiate(info.wheelPrefab, wheel.position, wheel.rotation) as GameObject).transform.SetParent(wheel);

        wheel = model.transform.FindChild("FRWheel");
        (Instantiate(info.wheelPrefab, wheel.position, wheel.rotation) as GameObject).transform.SetParent(wheel);

        wheel = model.transform.FindChild("RLWheel");
        (Instantiate(info.wheelPrefab, wheel.position, wheel.rotation) as GameObject).transform.SetParent(wheel);

        wheel = model.transform.FindChild("RRWheel");
        (Instantiate(info.wheelPrefab, wheel.position, wheel.rotation) as GameObject).transform.SetParent(wheel);

        carModels.Add(model);
        // Every model starts hidden; ShowCar activates the selected one.
        carModels[carModels.Count - 1].SetActive(false);
    }

    public void Play()
    {
        // The stored string is a Resources path (folder plus asset name) that CarController passes
        // to Resources.Load.
        PlayerPrefs.SetString("SelectedCar", carsDataFolder + cars[currentCar].name);
        SceneManager.LoadScene(sceneName);
    }

    public void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Quit();
        }
    }

    public void Quit()
    {
        ZyManager.CallAppExit ();
    }


}
