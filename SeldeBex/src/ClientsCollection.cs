using System;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;

namespace SeldeBex
{
    /// <summary>
    /// List of discovered devices, identified by MAC address. numOfClients mirrors
    /// clientItems.Count after every change made through these methods.
    /// </summary>
    public class ClientsCollection
    {
        public ClientsCollection()
        {
            numOfClients = 0;
            clientItems = new ObservableCollection<ClientDevices>();
        }

        public int numOfClients;  // Total number of clients involved
        public ObservableCollection<ClientDevices> clientItems;
        
        /// <summary>
        /// Adds without a duplicate check, so call NewClient first to keep one entry per MAC.
        /// Always returns true.
        /// </summary>
        public bool InsertClientNetIdent(string MacAddr, string strIpAddress, string strSubnetMask, string strGateway, string strDevName)
        {
            bool retVal = true;
            Console.WriteLine("Added client with MAC address: " + MacAddr);
            clientItems.Add(new ClientDevices(MacAddr, strIpAddress, strSubnetMask, strGateway, strDevName, DateTime.Now, 0));
            numOfClients = clientItems.Count;
            Console.WriteLine("Up-to-date number of clients: " + numOfClients);
            return retVal;
        }

        /// <summary>
        /// Returns true when no entry has this MAC. The match is ordinal and case-sensitive, so
        /// "ab" and "AB" count as different devices. A null MacAddr throws.
        /// </summary>
        public bool NewClient(String MacAddr)
        {
            bool retVal = true;
            // Find the client in the collection
            foreach (var item in clientItems)
            {
                // If the client already exists, don't add and return
                if (MacAddr.Equals(item.EthAddress))
                {
                    retVal = false; 
                    break;
                }
            }
            return retVal;
        }

        public void RemoveClient(ClientDevices clientToRemove)
        {
            Console.WriteLine("Client with MAC address " + clientToRemove.EthAddress + " is removed from the collection");
            // Remove does nothing if the item is absent, and the count then stays the same.
            clientItems.Remove(clientToRemove);
            numOfClients = clientItems.Count;
            Console.WriteLine("Up-to-date number of clients: " + numOfClients);
        }

        // Function used to get the client with the given MAC address
        public ClientDevices GetClientFromMacAddr(string MacAddr)
        {
            ClientDevices retValClient = null;
            // Find the client in the collection
            foreach (var item in clientItems)
            {
                // If the client with the corresponding MAC address is found we return it
                if (MacAddr.Equals(item.EthAddress))
                {
                    retValClient = item;
                    break;
                }
            }
            return retValClient;
        }
        // Function checks if an IP Address is being used already in the system (returns true if being used, false otherwise) 
        public bool IsIPUsed(string IPAddr)
        {
            bool retVal = false;
            // Find the client in the collection
            foreach (var item in clientItems)
            {
                // If it is equal to a detail we can return
                if (IPAddr.Equals(item.IPAddressCurrent))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        // Funciton for removing all clients from the collection
        public bool RemoveAll()
        {
            bool retVal = false;
            // Start from the end and remove all items in the collection
            for (int i = (clientItems.Count - 1); i >= 0; i--)
            {
                // Each RemoveAt raises its own Remove notification for bound views, unlike Clear,
                // which raises a single Reset.
                clientItems.RemoveAt(i);
            }

            // if the client count becomes zero then the remove all client is sucessful
            numOfClients = clientItems.Count;
            if (numOfClients == 0)
            {
                retVal = true;
            }
            return retVal;
        }
    }
}
