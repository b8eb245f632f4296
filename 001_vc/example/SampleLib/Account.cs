/*
 * A sample class for the host to drive: a two-argument constructor, plain and array properties,
 * Deposit, and Notify, which fires a user event on a registered host object.
 */
using System;
using PowerBuilder;

namespace SampleLib
{
    public class Account
    {
        public Account(string owner, int balance)
        {
            Owner = owner;
            Balance = balance;
        }

        public string Owner { get; set; }
        public int Balance { get; set; }
        public int[] Slots { get; set; } = new int[3];
        public string[,] Grid { get; set; } = new string[2, 2];
        public string Domain => AppDomain.CurrentDomain.FriendlyName;

        public int Deposit(int amount)
        {
            Balance += amount;
            return Balance;
        }

        // .NET code firing a user event on the PowerBuilder object registered under registeredId.
        public string Notify(string registeredId)
        {
            string reply = null;
            // reply is filled by reference, and Notify returns the status and the reply joined by
            // a space.
            int status = RegisteredObject.TriggerEvent(registeredId, "ue_changed", Owner, ref reply);
            return status + " " + reply;
        }
    }
}
