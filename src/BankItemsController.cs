/*
 * Builds the bank screen's offer slots. Offers backed by an active daily ticket are listed first,
 * other current offers are filtered through their upgradeToLot chains, and at most six entries
 * each get a BankItem. Init does the whole rebuild: it gathers entries into AllBankData, destroys
 * the old slots, creates one slot per entry in a grid, then sets up each slot from the entry at
 * the same index. ResetClickability makes every existing slot clickable again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BankItemsController : MonoBehaviour
{
    const float ITEM_WIDTH = 310f;
    const float ITEM_HEIGHT = 220f;
    const float BORDER_SHIFT = 50f + 55f;

    /// <summary>
    /// Pairs an offer with its active ticket. The ticket stays null for offers shown without one,
    /// and that decides between Init and InitTicket below.
    /// </summary>
    class BankVO
    {
        public BankItemData data;
        public DailyTicketXml ticket;
    }

    List<BankVO> AllBankData;
    public List<BankItem> BankItems;

    #region functions

    #region public

    public void Init()
    {
        List<BankItemData> AllItems = BankDataHelper.ActualBankItems();

        List<DailyTicketXml> AllTickets = UserDataBankModule.GetActiveTickets();
        AllBankData = new List<BankVO>();

        List<int> itemsToRemove = new List<int>();
        List<int> idsToShow = new List<int>();

        foreach (DailyTicketXml ticket in AllTickets)
        {
            BankItemData item = BankDataHelper.GetBankItemByName(ticket.product_id);
            if (item == null)
                continue;

            BankVO data = new BankVO()
            {
                ticket = ticket,
                data = item
            };

            // The lot this ticketed offer upgrades into is queued for removal, so it is not also
            // listed next to it.
            if (data.data.upgradeToLot != -1)
                itemsToRemove.Add(data.data.upgradeToLot);

            idsToShow.Add(data.data.id);
            // Dropping the ticketed offer from the candidates keeps it from being added a second
            // time as a ticket-less entry below.
            AllItems = AllItems.FindAll(x => x.id != data.data.id);
            AllBankData.Add(data);
        }

        // For a multi-day offer that no other candidate upgrades into, its upgrade target is
        // queued for removal, so the head of such a chain stays while later links are dropped.
        foreach (BankItemData item in AllItems)
        {
            if (item.days > 1 && item.upgradeToLot != -1)
                if (AllItems.Find(x => x.upgradeToLot == item.id) == null)
                    itemsToRemove.Add(item.upgradeToLot);
        }

        // Repeats until a pass changes nothing. Any candidate that upgrades into a shown id leaves
        // the candidates, and its own id takes that id's place in idsToShow, so lower links of a
        // chain ending at a ticketed offer are dropped one by one.
        do
        {
            bool needShow = false;
            for (int i = AllItems.Count - 1; i > -1; i--)
            {
                BankItemData itemToShow = AllItems[i];
                if (idsToShow.Contains(itemToShow.upgradeToLot))
                {
                    idsToShow.Add(itemToShow.id);
                    idsToShow.Remove(itemToShow.upgradeToLot);
                    AllItems.Remove(itemToShow);
                    needShow = true;
                }
            }
            if (!needShow)
                break;
        } while (true);
        // Removal cascades along a chain: removing an item queues its own upgradeToLot, and passes
        // repeat until one removes nothing.
        do
        {
            bool needRemove = false;
            for (int i = AllItems.Count - 1; i > -1; i--)
            {
                BankItemData itemToRemove = AllItems[i];
                if (itemsToRemove.Contains(itemToRemove.id))
                {
                    if (itemToRemove.upgradeToLot != -1)
                        itemsToRemove.Add(itemToRemove.upgradeToLot);
                    itemsToRemove.Remove(itemToRemove.id);
                    AllItems.Remove(itemToRemove);
                    needRemove = true;
                }
            }
            if (!needRemove)
                break;
        } while (true);

        foreach (BankItemData data in AllItems)
        {
            BankVO vo = new BankVO()
            {
                ticket = null,
                data = data.Clone()
            };

            AllBankData.Add(vo);
        }

        // Ticketed entries were added first, so trimming to six drops ticket-less offers before
        // ticketed ones.
        if (AllBankData.Count > 6)
            AllBankData = AllBankData.GetRange(0, 6);

        ClearItems();
        CreateItems();

        // CreateItems made exactly one slot per AllBankData entry, so both lists share indices
        // here.
        for (int i = 0; i < BankItems.Count; i++)
        {
            if (AllBankData[i].ticket == null)
                BankItems[i].Init(AllBankData[i].data);
            else
                BankItems[i].InitTicket(AllBankData[i].data, AllBankData[i].ticket.tickets_left);
        }
    }

    #endregion public

    #region protected

    /// <summary>
    /// Destroys slots in reverse order and always leaves BankItems as a new empty list, even when
    /// it was null.
    /// </summary>
    private void ClearItems()
    {
        if (BankItems != null)
        {
            for (int i = BankItems.Count - 1; i > -1; i--)
                Destroy(BankItems[i].gameObject);
        }
        BankItems = new List<BankItem>();
    }


    private void CreateItems() //создание 3 ячеек по 2 вертикально
    {
        BankItems = new List<BankItem>();

        float xOffset = (Initializer.instance.GetWorldWidth() - 20)/3f;

        for (int i = 0; i < AllBankData.Count; i++) //тут 6 итераций
        {
            // posY holds the column (-1, 0, 1) and posX the row going down. For i = 4, posY is 0
            // and posX is -1 by integer division, giving x = 0 and y = -220 + 105 = -115.
            float posY = i%3 - 1;
            float posX = -i/3;
            Vector3 pos = new Vector3(posY*xOffset, posX*ITEM_HEIGHT + BORDER_SHIFT, -1);

            BankItem item = BankItem.CreateItem(transform, pos, i + 1);
            BankItems.Add(item);
        }
    }

    #endregion protected

    #endregion functions

    public void ResetClickability()
    {
        foreach (BankItem bankItem in BankItems)
            bankItem.isClickable = true;
    }
}
