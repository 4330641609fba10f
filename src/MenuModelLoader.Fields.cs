using System.Collections.Generic;
using Core;
using UnityEngine;

// The model bundles by class id (empty until their turn in the queue comes), the queue of classes to
// load, and the requests waiting for their model.
public partial class MenuModelLoader
{
    private Dictionary<int, BundleAssetHandleAsync<GameObject>> m_Handles = new Dictionary<int, BundleAssetHandleAsync<GameObject>>();
    private Queue<int> m_Queue = new Queue<int>();
    private List<ModelCallback> m_CallbackList = new List<ModelCallback>();

    private partial class ModelCallback
    {
        public GSCharacter character;
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation;
        public float baseScale;
        public Camera characterCamera;
        public GameObject callingGameObject;
        public System.Action<GameObject> completeCallback;
        public bool stripGameScripts;
        public float maxHeight;
    }
}
