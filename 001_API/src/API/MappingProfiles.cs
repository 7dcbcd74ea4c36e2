/*
 * AutoMapper profile that pairs Reservation with ReservationDto in both directions by property
 * name.
 */
using API.Dtos;
using API.Models;
using AutoMapper;

namespace API;
public class MappingProfiles : Profile
{
    public MappingProfiles()
    {
        CreateMap<Reservation, ReservationDto>().ReverseMap();
    }
}
