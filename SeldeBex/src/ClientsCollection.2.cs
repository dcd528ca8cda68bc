/*
 * Keeps the list of known client devices in an observable collection, with numOfClients mirroring
 * its size. NewClient and GetClientFromMacAddr scan the list for an exact MAC string match, and
 * IsIPUsed scans it for an exact current-IP match. The insert and remove methods change the list
 * and then refresh the count. Because ObservableCollection raises change notifications, anything
 * bound to clientItems sees each add and removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;

namespace SeldeBex
{
    public class ClientsCollection
    {
        /// <summary>
        /// Kept equal to clientItems.Count by reassigning it after each change these methods make.
        /// </summary>
        public int numOfClients;
        public ObservableCollection<ClientDevices> clientItems;

        public ClientsCollection()
        {
            numOfClients = 0;
            clientItems = new ObservableCollection<ClientDevices>();
        }

        //This method takes required parameters for every single item in ClientDevices class, and adds it to the observablecollection:clientItems

        public bool InsertClientNetIdent(string MacAddr, string strIpAddress, string strSubnetMask, string strGateway, string strDevName)
        {
            bool retVal = false;



            Console.WriteLine("Added client with MAC address: " + MacAddr);
            // No duplicate check is made here, so the same MAC can be added twice unless NewClient
            // is checked first; the entry is stamped with the current time.
            clientItems.Add(new ClientDevices(MacAddr, strIpAddress, strSubnetMask, strGateway, strDevName, System.DateTime.Now, 0));

            

            numOfClients = clientItems.Count;

            Console.WriteLine("Up-to-date number of clients: " + numOfClients);
            retVal = true;

            

            return retVal;
        }

        //checks if obtained client has been registered before, if yes returns false
        public bool NewClient(string MacAddr)
        {
            bool retVal = true;

            // Linear scan with an exact, case-sensitive string comparison, so "AA-BB" and "aa-bb"
            // count as different clients; with a non-empty list a null MacAddr throws on the
            // Equals call.
            foreach (ClientDevices cItem in clientItems)
            {
                //found, break from the loop
                if (MacAddr.Equals(cItem.EthAddress))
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
            clientItems.Remove(clientToRemove);
            numOfClients = clientItems.Count;
            Console.WriteLine("Up-to-date number of clients: " + numOfClients);
        }

        public ClientDevices GetClientFromMacAddr(string MacAddr)
        {
            foreach (ClientDevices cItem in clientItems)
            {
                if (MacAddr.Equals(cItem.EthAddress))
                {
                    return cItem;
                }
            }

            // Null means no entry matched, so callers must check the result before using it.
            return null;
        }

        public bool IsIPUsed(string IPAddr)
        {
            bool retVal = false;

            foreach (ClientDevices cItem in clientItems)
            {
                if (IPAddr.Equals(cItem.IPAddressCurrent))
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        public bool RemoveAll()
        {
            bool retVal = false;

            // Removing from the end keeps the indices still to be visited valid, and each RemoveAt
            // raises its own collection-changed notification.
            for(int i = clientItems.Count - 1; i >= 0; i--) //should be counted backwards to be removed properly!!!
            {
                clientItems.RemoveAt(i); 
            }

            
            numOfClients = clientItems.Count;

            if(numOfClients == 0)
            {
                retVal = true;
            }


            return retVal;
        }
    }
}
