/*
 * A persistent startup object: Awake fixes the frame rate and random seed and keeps the object
 * across scene loads, and Initial runs the startup chain only once, always returning true.
 */
using UnityEngine;
public class InitialProxy : MonoSingleton<InitialProxy> {
    public bool Init {
        get;
        private set;
    }
	void Awake () {
        Application.targetFrameRate = 60;
        Random.seed = (int)System.DateTime.Now.Ticks;
        DontDestroyOnLoad(gameObject);
	}
    public override bool Initial() {
        if (Init == false) {
            if (GlobalConfig.Instance.Initial() == false) {
                Log.W("GlobalConfig Initial Fail!");
            }
            AudioMgr.Instance.Initial();
            // Unity names instantiated copies with a "(Clone)" suffix, so both names are checked
            // before the prefab is instantiated; this runs before AdMgr.Instance is used below.
            if (GameObject.Find("AdMgr") == null && GameObject.Find("AdMgr(Clone)") == null) {
                Instantiate(Resources.Load("Prefabs/AdMgr"));
            }

            GameData.Instance.Load();

            AdMgr.Instance.Initial();
            Init = true;
        }
        return true;
    }
}
