/*
 * Declares a chainable element query: OfClass narrows the results and returns the collector, then
 * Cast, ToList, Where or OrderBy produce the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitConnector.RevitAPI.Interfaces;
internal interface IRevitElementCollector
{
    IRevitElementCollector OfClass(Type classType);

    IRevitElementCollector OfClass<T>() where T : IRevitElement;

    IEnumerable<T> Cast<T>();

    List<IRevitElement> ToList();

    IEnumerable<IRevitElement> Where(Func<IRevitElement, bool> predicate);

    IOrderedEnumerable<IRevitElement> OrderBy<TKey>(Func<IRevitElement, TKey> keySelector);

    T GetNativeElement<T>();
}
