/*
 * Scene-level mock of server messages. Instance creates its own host object on first access, and
 * unit removal calls UnitManager.removeUnit directly.
 */
using UnityEngine;
using System.Collections;
using ServerObjects;
using System.Collections.Generic;

public partial class MockServer : MonoBehaviour
{

    /// Info about the singleton instance.

        public static MockServer Instance
        {
            get
            {
                //check to see if there is a singleton available...
                if (instance == null)
                {
                    // Created lazily on first access to Instance. Later accesses reuse the stored
                    // component until it is destroyed.
                    GameObject gameObject = new GameObject();
                    gameObject.name = "MOCK SERVER";
                    instance = gameObject.AddComponent<MockServer>();
                }
                return instance;
            }
        }


    public void SendMSG_addUnit(int classID, string name, float delay = 0.0f)
    {
        StartCoroutine(Response_addUnit(delay,classID));
    }

    public void SendMSG_sellUnit(int uID)
    {
        // Removal is immediate and tagged with the mockServer source.
        UnitManager.removeUnit(uID,"mockServer");
    }

    IEnumerator Response_addUnit(float delay, int classID)
    {

        yield return null;
    }


}
