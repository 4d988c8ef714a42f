using System.Collections.Generic;
using UnityEngine;

public class BaseBehavior : MonoBehaviour {

    // guarda listeners
    static Dictionary<string, List<GameObject>> listeners = new Dictionary<string, List<GameObject>>();

    // adiciona uma função de um script como listenner
    public static void AddListener(GameObject go, string method)
    {
        List<GameObject> list = null;
        // The same object can be added twice and then receives each message twice; there is no
        // removal apart from ClearListeners.
        if(listeners.TryGetValue(method, out list ))
        {
            list.Add(go);
        }
        else
        {
            list = new List<GameObject>();
            list.Add(go);
            listeners.Add(method, list);
        }
    }

    // envia uma mesangem para todos quem possuem a função cadastrada no dicionário do método
    public static void MySendMessage(string method, object param, Component Sender)
    {
        List<GameObject> list = null;
        if(listeners.TryGetValue(method, out list ))
        {
            foreach (GameObject go in list)
                go.BroadcastMessage(method, param, SendMessageOptions.DontRequireReceiver);
        }
        
        else
            Debug.LogWarning("Mensagem não cadastrada: " + method);
    }

    // printa o dicinario de listeners
    public static void PrintListeners()
    {
        foreach(KeyValuePair<string, List<GameObject>> pair in listeners)
        {
            string result = string.Empty;
            foreach(GameObject go in pair.Value)
                result += go.gameObject.name + ", ";

            Debug.Log(string.Empty + pair.Key + " = " + result);
        }
    }

    // limpa o dicionario de listeners
    public static void ClearListeners()
    {
        listeners.Clear();
    }

}
