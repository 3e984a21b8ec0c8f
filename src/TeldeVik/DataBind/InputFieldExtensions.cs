/*
 * Adds a TestDit extension to InputField that only writes a debug log line.
 */
using UnityEngine.UI;
using UnityEngine;

namespace TeldeVik.DataBind
{
    public static class InputFieldExtensions 
    {
        public static void TestDit(this InputField inputField)
        {
            Debug.Log("TestDit");
        }
    }
}
